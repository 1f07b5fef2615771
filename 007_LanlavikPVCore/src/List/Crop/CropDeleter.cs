/*
 * Deletes a set of crops, splitting them into crops still referenced elsewhere and unreferenced
 * ones. Referenced crops are hidden and reported as in use. Unreferenced crops are removed
 * together with their dependent records, one table group at a time. Every step reports into the
 * shared BR result and stops at the first failure. The outer data access session in Execute is
 * completed only when the whole run succeeded.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Holds a caller-supplied Connect and a lazily created BR. Both are used by every step, so set
    /// Connect before calling Execute.
    /// </summary>
    public sealed class CropDeleter
    {
        /// <summary>
        /// Collects the "in use" violations raised in Execute. They are merged into BR only after
        /// the data access session has ended.
        /// </summary>
        private readonly BusinessResult _unicityBR = new();

        private BusinessResult _br;

        private const string DeleteCropsQuery = "DELETE PV.Crop\r\nFROM PV.Crop \r\nWHERE PV.Crop.CropId IN (SELECT Id FROM @CropIds) \r\nAND DomainId = @DomainId;";

        public ConnectBase Connect
        {
            get;
            set;
        }

        /// <summary>
        /// Created on first read when no value was assigned, so callers can always read errors from
        /// it. Assigning it lets a caller share one result across several operations.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_br == null)
                {
                    _br = new BusinessResult();
                }
                return _br;
            }
            set
            {
                _br = value;
            }
        }

        /// <summary>
        /// Example: for ids {A,B,C}, if IsCropsUsed returns {B}, then B gets a UsingError violation
        /// and is hidden. A and C are passed on to ManageUnusedCrops.
        /// </summary>
        public void Execute(IEnumerable<Guid> cropIds, CropFilter cropFilter)
        {
            // An empty id set returns before any session is opened, and BR is left untouched.
            if (!cropIds.Any())
                return;

            using (DataAccessSession<SqlDataExceptionHandlerCrop> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerCrop>(Connect, BR))
            {
                HashSet<Guid> usedCropIds = CropDalService.IsCropsUsed(cropIds, dataAccessSession.Connection, BR);
                foreach (Guid purposeId in usedCropIds)
                {
                    Common.List.Crop.Crop item = new Common.List.Crop.Crop
                    {
                        Id = purposeId
                    };
                    // The violation is keyed by a Crop entity carrying only the id, which is
                    // enough to point the error at that crop.
                    _unicityBR.EntitiesRef[item].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError);
                }

                if (usedCropIds.Count > 0)
                {
                    // Used crops are not deleted. Setting their visibility flag to false is their
                    // only change.
                    CropDalService.SetIsVisibleForCrop(usedCropIds, isVisible: false, dataAccessSession.Connection, BR);
                }

                // Except also removes duplicate ids, so each unused crop is processed once.
                List<Guid> unUsedCropIds = cropIds.Except(usedCropIds).ToList();

                if (unUsedCropIds.Count > 0)
                {
                    ManageUnusedCrops(unUsedCropIds, cropFilter, dataAccessSession.Connection);
                    // This early return skips Complete and also skips merging the in-use
                    // violations into BR.
                    if (!BR.IsSuccess)
                    {
                        return;
                    }
                }

                // Only completing the session commits the hiding and deletions done inside it.
                if (BR.IsSuccess)
                    dataAccessSession.Complete();
            }

            // Runs after the session has ended, on the success path and also when Complete was
            // skipped because BR had already failed.
            BR.Merge(_unicityBR);
        }

        /// <summary>
        /// Looks at each distinct botanical species among the loaded crops. For species that other
        /// crops still share, it loads their varieties and global growth stages. An empty or null
        /// crop collection does nothing.
        /// </summary>
        public void ManageVarietiesAndGrowthStages(IEnumerable<LookupCrop> lookupCrops, CropFilter filter, IEnumerable<Guid> unusedCropIds, ConnectBase connect)
        {
            if (lookupCrops != null && lookupCrops.Any())
            {
                List<int> botaniqueSpeciesIdUsed = new();
                HashSet<Guid> varietiesIds = new();
                HashSet<Guid> growthStagesIds = new();

                // Example: crops with species 5, 5 and 7 lead to two species checks, because the
                // list below skips a species it has already seen.
                foreach (int botanicalSpeciesId in lookupCrops.Select(item => item.BotanicalSpeciesId))
                {
                    if (botaniqueSpeciesIdUsed.Contains(botanicalSpeciesId))
                    {
                        continue;
                    }
                    // The ids of the crops being deleted are passed in so the check can look for
                    // other crops of the same species. A failed check stops the loop at once.
                    bool isExist = CropDalService.IsCropWithSameBotaSpeStillExisting(botanicalSpeciesId, unusedCropIds, connect, BR);
                    if (!BR.IsSuccess)
                    {
                        return;
                    }
                    if (isExist)
                    {
                        CropDalService cropDal = new();
                        VarietyCollection lookupVarieties = cropDal.LoadVarieties(new VarietyFilter()
                        {
                            BotanicalSpeciesId = botanicalSpeciesId,
                            DisplayOnlyVisibleInList = false,
                            FilterInfoLevels = filter.FilterInfoLevels
                        }, connect as Progiciel.Data.Connect, BR);
                        GrowthStageCollection lookupGrowthStages = cropDal.LoadGrowthStages(new GrowthStageFilter()
                        {
                            BotanicalSpeciesId = botanicalSpeciesId,
                            DataKinds = DataKinds.Global,
                            FilterInfoLevels = filter.FilterInfoLevels
                        }, connect as Progiciel.Data.Connect, BR);

                        foreach (Variety v in lookupVarieties)
                        {
                            varietiesIds.Add(v.Id);
                        }
                        foreach (GrowthStage gS in lookupGrowthStages)
                        {
                            growthStagesIds.Add(gS.Id);
                        }
                    }

                    botaniqueSpeciesIdUsed.Add(botanicalSpeciesId);
                }
            }
        }

        /// <summary>
        /// Opens its own session on the given connection and BR. It completes that session only if
        /// BR is still successful after the delete.
        /// </summary>
        private void DeleteCrops(IEnumerable<Guid> cropIds, ConnectBase connect)
        {
            using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(DeleteCropsQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));
                    // Adds the synchronisation context for the Crop concept to the command before
                    // it runs.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.Crop, command);
                    command.ExecuteNonQuery();
                }

                if (BR.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Runs the dependent deletions in a fixed order and returns at the first failure recorded
        /// in BR. The loaded crop lookups are read before the crop rows go, because the aspect ids
        /// used at the end come from them.
        /// </summary>
        private void ManageUnusedCrops(List<Guid> cropIds, CropFilter filter, ConnectBase connect)
        {
            LoadListService loadService = new LoadListService();

            LookupCropFilter lookupFilter = new LookupCropFilter()
            {
                // We force this LoadingLevel because the mapping is different between CompleteCrop (full infos) and LookupCrop (light informations) entities.
                // If mapping is modified for CompleteCrop entities, the DeleteCrops method returns success but does not delete crop record.
                LoadingLevel = Common.LoadingLevel.Lookup,

                IdsToLoad = new HashSet<Guid>(cropIds),
                DataKinds = DataKinds.Global,
                CropInfoLevels = CropInfoLevels.BotanicalSpeciesId | CropInfoLevels.AspectId
            };

            // The load writes into its own result, which is merged into BR so a load failure stops
            // everything that follows.
            LookupCropCollection lookupCrops = loadService.LoadCrops(lookupFilter, connect as Progiciel.Data.Connect, out BusinessResult loadBR);
            BR.Merge(loadBR);

            if (!BR.IsSuccess)
            {
                return;
            }

            PhytoDalService phytoDal = new();
            PhytoUseFilter phytoFilter = new()
            {
                PhytoUseSource = PhytoUseSource.Crop,
                DataKinds = DataKinds.Global,
                IsLockedOnly = false,
                FilterInfoLevels = filter.FilterInfoLevels
            };
            // Removes the phytosanitary uses whose source is one of these crops, including locked
            // ones, since IsLockedOnly is false.
            BR.Merge(phytoDal.DeletePhytoUses(cropIds, phytoFilter, connect as Progiciel.Data.Connect));
            if (!BR.IsSuccess)
            {
                return;
            }

            // Receives the same unused ids so the species check can tell whether other crops still
            // use the same species.
            ManageVarietiesAndGrowthStages(lookupCrops, filter, cropIds, connect);
            if (!BR.IsSuccess)
            {
                return;
            }

            // Seed filter settings are removed only for botanical species that no remaining crop
            // uses.
            CropDalService.DeleteSeedFilterSettingsIfBotaSpeUnused(cropIds, connect, BR);
            if (!BR.IsSuccess)
            {
                return;
            }

            CropDalService.DeleteCropResidues(cropIds, connect, BR);
            if (!BR.IsSuccess)
            {
                return;
            }

            CropDalService.DeleteCropDestinations(cropIds, connect, BR);
            if (!BR.IsSuccess)
            {
                return;
            }

            ActiveSubstanceCeilingFilter activeSubstanceCeilingFilter = new()
            {
                CropIds = cropIds,
                FilterInfoLevels = filter.FilterInfoLevels,
                SyncFilter = filter.SyncFilter
            };

            BR.Merge(ActiveSubstanceDalService.DeleteActiveSubstanceCeilings(activeSubstanceCeilingFilter, connect));
            if (!BR.IsSuccess)
            {
                return;
            }

            CropDalService.DeletePERCropAssociations(cropIds, connect, BR);
            if (!BR.IsSuccess)
            {
                return;
            }

            // Crop rows are removed after residues, destinations, ceilings and PER associations.
            // Harvests, aspects and import associations follow afterwards.
            DeleteCrops(cropIds, connect);
            if (!BR.IsSuccess)
            {
                return;
            }

            HarvestFilter harvestFilter = new()
            {
                FilterInfoLevels = filter.FilterInfoLevels
            };
            // Custom harvests are deleted too, because deleteCustomHarvest is true.
            BR.Merge(new HarvestDalService().DeleteHarvests(cropIds, deleteCustomHarvest: true, harvestFilter, connect as Progiciel.Data.Connect));
            if (!BR.IsSuccess)
            {
                return;
            }

            // BR is always successful at this point, so the condition comes down to whether any
            // crops were loaded. Only crops with an AspectId contribute an aspect to delete.
            if (lookupCrops != null && lookupCrops.Any() && BR.IsSuccess)
            {
                BusinessResult webMappingBR = new BusinessResult();
                AspectDalService.DeleteAspects(lookupCrops.Where(lookupCrop => lookupCrop.AspectId.HasValue)
                                                       .Select(lookupCrop => lookupCrop.AspectId.Value).ToList(),
                                               connect as Progiciel.Data.Connect, webMappingBR);
                BR.Merge(webMappingBR);
            }

            // Import associations are deleted by business id even if the aspect deletion just
            // failed. Both results end up merged into BR.
            BusinessResult importBR = new BusinessResult();
            IEDalService.DeleteAssociations(DeleteMode.FromBusinessIds, cropIds, Concept.Crop, connect, importBR);
            BR.Merge(importBR);
        }
    }
}
