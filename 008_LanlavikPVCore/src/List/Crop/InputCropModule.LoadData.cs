/*
 * Loads crop data for the input crop module in stages chosen by CropInfoLevels flags, and keeps
 * variety validation in step with edits. When BaseData is requested, LoadData fetches all crops
 * through IInputCropService, fills their lookups through InitializeLookups, resolves aspects and
 * hands the crops to CurrentEntities. For the current crop only, it then loads growth stages,
 * varieties or crop export data on demand, when that exact level is passed and the entity's
 * collection is still null. After loading growth stages or varieties, it nulls the same collection
 * on other crops of the same botanical species whose lists differ, so those crops reload on their
 * next request. The two Changed handlers clear Code or Name violations on the current crop's
 * varieties that still hold the old value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Fertilizing;
using System.Linq;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Crop module.
    /// </summary>
    public partial class InputCropModule : PVModule<Common.List.Crop.Crop, CropView>
    {
        /// <summary>
        /// Handles the Changed event of the CodeProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Variety,VarietyView,System.String>"/> instance containing the event data.</param>
        void CodeProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.List.Crop.Variety, Lanlavik.PV.Core.List.Crop.InputCrop.VarietyView, string> e)
        {
            // Nothing is done when no crop is selected or it has no varieties, so the Where below
            // never runs on a null collection.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Varieties != null
                && CurrentItems.CurrentItem.Varieties.Any())
            {
                // Finds every variety of the current crop whose Code still equals the value being
                // replaced. For example, if two varieties both had code "A" and one is changed to
                // "B", the one still holding "A" is matched. Whether the edited item itself
                // matches depends on when the event is raised relative to the update.
                IEnumerable<VarietyView> previousNameVariety = CurrentItems.CurrentItem.Varieties.Where(variety => variety.Code == e.OldValue);
                // The result of Where is never null, so in practice only the Any test decides
                // whether the loop runs.
                if (previousNameVariety != null && previousNameVariety.Any())
                {
                    foreach (VarietyView item in previousNameVariety)
                    {
                        // Removes only the Code property's violations on each matched item;
                        // violations on other properties stay as they are.
                        VarietyView.CodeProperty.ClearViolations(item);
                    }

                }
            }
        }

        /// <summary>
        /// Handles the Changed event of the NameProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Variety,VarietyView,System.String>"/> instance containing the event data.</param>
        void NameProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.List.Crop.Variety, Lanlavik.PV.Core.List.Crop.InputCrop.VarietyView, string> e)
        {
            // Same guard as in CodeProperty_Changed: a crop must be selected and must have at
            // least one variety.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Varieties != null 
                && CurrentItems.CurrentItem.Varieties.Any())
            {
                // Matches varieties whose Name equals the old value, mirroring the Code handler
                // but for the Name property.
                IEnumerable<VarietyView> previousNameVariety = CurrentItems.CurrentItem.Varieties.Where(variety => variety.Name == e.OldValue);
                if (previousNameVariety != null && previousNameVariety.Any())
                {
                    foreach (VarietyView item in previousNameVariety)
                    {
                        // Only Name violations are cleared on the matched varieties; Code
                        // violations are untouched.
                        VarietyView.NameProperty.ClearViolations(item);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Loads data.
        /// </summary>
        public void LoadData(CropInfoLevels cropInfoLevels)
        {
            // A freshly built result. If BaseData is not among the flags, this is the result
            // checked before the per-crop loading below.
            BusinessResult businessResult = new BusinessResult();
            // HasFlag is used here, so BaseData may be combined with other levels. The later
            // blocks compare with ==, so they run only when their level is passed on its own.
            if (cropInfoLevels.HasFlag(CropInfoLevels.BaseData))
            {
                // Stores the fertilizing update permission in a field, taking it once per base
                // load rather than once per crop.
                _canManageUpdateFertiData = FertilizingManager.CanManageUpdateFertiData();
                // Crops are requested with LoadAspect set to false. Their aspects are resolved
                // afterwards through AspectDataProvider, once the lookups have been loaded.
                CropFilter cropFilter = new()
                {
                    LoadAspect = false,
                    CropId = Guid.Empty,
                    LoadingLevel = LoadingLevel.Advanced,
                    DisplayOnlyVisibleInList = PVContextManager.DefaultFilterSettings.DisplayOnlyVisibleInList,
                    CropInfoLevels = cropInfoLevels,
                };
                // The service reports problems through businessResult. This replaces the result
                // created above, so those problems are what the check further down sees.
                var crops = Lanlavik.ServiceModel.ServiceProviderHelper<IInputCropService>.Instance.LoadCrops(cropFilter, out businessResult);
                // With no crops returned, CurrentEntities is left as it was and nothing is thrown
                // here. Any violations still block the per-crop loading below.
                if (!crops.IsNullOrEmpty())
                {
                    if (!businessResult.HasViolations())
                    {
                        // Lookups are loaded only when the crop load itself succeeded. Their
                        // result is merged so that one check covers both.
                        var businessResultInitializeData = InitializeLookups(crops);
                        businessResult.Merge(businessResultInitializeData);
                        if (!businessResult.HasViolations())
                        {
                            foreach (var crop in crops)
                            {
                                // Swaps each crop's aspect for the instance held by
                                // AspectDataProvider, looked up by id. This relies on
                                // InitializeLookupAspect having loaded any ids that were missing
                                // from the provider.
                                crop.CropDescription.Aspect = AspectDataProvider.AspectFromId(crop.CropDescription.Aspect.Id, true);
                            }
                            // Crops reach the module only when both the load and the lookups
                            // report no violations. On lookup violations nothing is loaded and
                            // nothing is thrown here.
                            CurrentEntities.LoadFrom(crops);
                        }
                    }
                    else
                    {
                        // Violations from the crop load itself are passed to ThrowBusinessResult.
                        ThrowBusinessResult(businessResult);
                    }
                }
            }

            // Gates all per-crop loading on the result so far, whether that is the fresh one or
            // the one from the base load.
            if (!businessResult.HasViolations() )
            {

                // A null GrowthStages collection means "not loaded yet". Nulling it later on
                // sibling crops is what makes them reload here.
                if (cropInfoLevels == CropInfoLevels.GrowthStage 
                    && CurrentItems.CurrentItem != null
                    && CurrentItems.CurrentItem.Entity.GrowthStages == null)
                {
                    // Stays null if a service call leaves it unset, and the assignment below is
                    // then skipped.
                    Common.List.Crop.GrowthStageCollection growthStages = null;

                    // Customer kind decides the source. Non-Cirrus solutions try fertilizing
                    // growth stages first, and Cirrus solutions read referential ones directly.
                    if( PV.Common.Right.FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Cirrus )
                    {
                        // For Admin solution, growthStages are loaded from fertilizing data first
                        growthStages = ServiceModel.ServiceProviderHelper<IInputCropService>.Instance.LoadGrowthStages(CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value,
                            DataKinds.Fertilizing, out businessResult);

                        // Only a successful fertilizing load goes on to the referential fallback
                        // and the national-id lookups.
                        if (!businessResult.HasViolations())
                        {
                            //if no growthStage for Fertilized growthStage, take those for Referential growthStage
                            if (growthStages.Count == 0)
                            {
                                // Fallback used when the species has no fertilizing growth stages:
                                // the referential ones are loaded instead.
                                growthStages = ServiceModel.ServiceProviderHelper<IInputCropService>.Instance.LoadGrowthStages(CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value,
                                    DataKinds.Referential, out businessResult);

                                if (!businessResult.HasViolations())
                                {
                                    // When the referential list is empty as well, the ids are left
                                    // alone and the crop is not marked as initialized from
                                    // referential data.
                                    if (growthStages.Count != 0)
                                    {
                                        //store the national guid
                                        foreach (var item in growthStages)
                                        {
                                            // Each referential stage keeps its original id as
                                            // NationalId and gets a new local id. The national ids
                                            // collected below therefore point back to the
                                            // referential records.
                                            item.NationalId = item.Id;  // Store the national guid
                                            item.Id = Guid.NewGuid();   // Generate local guid
                                        }
                                        // Flags the crop so that other code can tell its growth
                                        // stages were copied from referential data rather than
                                        // fertilizing data.
                                        CurrentItems.CurrentItem.IsGrowthStageCollectionInitializedByReferential = true;
                                    }
                                }
                                else
                                {
                                    // Referential load failures are reported through the crop
                                    // view's own ThrowBusinessResult, not the module's.
                                    CurrentItems.CurrentItem.ThrowBusinessResult(businessResult);
                                }
                            }

                            // A set, so stages sharing the same national id are asked for only
                            // once.
                            HashSet<Guid> idsGrowthStageNational = new();
                            // Only stages with a NationalId are collected. For example, three
                            // stages of which two came from the referential copy give two ids.
                            foreach (var growthStage in growthStages.Where(item => item.NationalId.HasValue))
                            {
                                idsGrowthStageNational.Add(growthStage.NationalId.Value); // create list of national guids
                            }

                            // The lookup provider is queried only when at least one national id
                            // exists.
                            if (idsGrowthStageNational.Count > 0)
                            {
                                LookupGrowthStageDataProvider growthStageLookupProvider = InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.Description);

                                Common.List.Crop.LookupGrowthStageFilter lookupFilter = new Common.List.Crop.LookupGrowthStageFilter();
                                lookupFilter.IdsToLoad = idsGrowthStageNational;
                                lookupFilter.DataKinds = DataKinds.Referential;
                                lookupFilter.LoadingLevel = LoadingLevel.Aspect;
                                // Loads the referential growth stage lookups for those national
                                // ids at Aspect level. Its result is written into businessResult
                                // and is not checked here.
                                growthStageLookupProvider.GetEntities(lookupFilter, out businessResult);
                            }
                        }
                        else
                        {
                            // Failure of the fertilizing growth stage load is reported through the
                            // module.
                            ThrowBusinessResult(businessResult);
                        }
                    }
                    else
                    {
                        // For Cirrus solution, growthStages come from national data
                        growthStages = ServiceModel.ServiceProviderHelper<IInputCropService>.Instance.LoadGrowthStages(CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value,
                            DataKinds.Referential, out businessResult);

                        if (businessResult.HasViolations())
                        {
                            // In the Cirrus path, referential growth stages are used as loaded:
                            // their ids are not rewritten and no lookup preload is done.
                            ThrowBusinessResult(businessResult);
                        }
                    }

                    if ( growthStages != null )
                    {
                        // Stages are stored sorted by Order, so the stored sequence does not
                        // depend on the order the service returns them in.
                        CurrentItems.CurrentItem.Entity.GrowthStages = new GrowthStageCollection(growthStages
                                                                                                 .OrderBy(item => item.Order)
                                                                                                 .ToList());
                    }

                    // Other crops of the same botanical species that already hold growth stages.
                    // The current crop is excluded by id.
                    var cropViewWithSameGrowthStage = this.CurrentItems.Where(crop => crop.CropDescription.BotanicalSpecies.Id == CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id
                                                                                    && crop.Id != CurrentItems.CurrentItem.Id
                                                                                    && crop.GrowthStages != null);

                    if (!cropViewWithSameGrowthStage.IsNullOrEmpty() )
                    {
                        foreach (CropView cropView in cropViewWithSameGrowthStage)
                        {
                            // Update all crop with the same species but must be compared before
                            if (!ListHelper.Compare(cropView.GrowthStages, CurrentItems.CurrentItem.GrowthStages))
                            {
                                // A sibling whose list differs from the one just loaded has its
                                // collection cleared. Its next GrowthStage request then reloads
                                // it, while matching siblings keep theirs.
                                cropView.Entity.GrowthStages = null;
                            }
                        }
                    }
                }

                // Varieties are loaded only on a request for the Variety level alone, and only
                // when the entity has none yet.
                if (cropInfoLevels == CropInfoLevels.Variety
                    && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Entity != null
                    && CurrentItems.CurrentItem.Entity.Varieties == null)
                {
                    // Load only variety for this crop
                    var varieties = ServiceModel.ServiceProviderHelper<IInputCropService>.Instance.LoadVarieties(CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value,
                        PVContextManager.DefaultFilterSettings.DisplayOnlyVisibleInList,
                        out businessResult);

                    // On success, the national ids of the loaded varieties are gathered so their
                    // referential lookups can be loaded first.
                    if (!businessResult.HasViolations())
                    {
                        HashSet<Guid> idsVariety = new HashSet<Guid>();
                        foreach (var variety in varieties)
                        {
                            // Varieties without a national id are skipped. The set can be empty
                            // and is still passed to the lookup filter below.
                            if (!variety.NationalId.IsNullOrEmpty())
                            {
                                idsVariety.Add(variety.NationalId.Value);
                            }
                        }

                        LookupVarietyDataProvider varietyLookupProvider = InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description);

                        Common.List.Crop.LookupVarietyFilter lookupFilter = new Common.List.Crop.LookupVarietyFilter();
                        lookupFilter.IdsToLoad = idsVariety;
                        lookupFilter.DataKinds = DataKinds.Referential;
                        lookupFilter.LoadingLevel = LoadingLevel.Aspect;
                        // Preloads referential variety lookups at Aspect level. This overwrites
                        // businessResult, which is not checked again in this block.
                        varietyLookupProvider.GetEntities(lookupFilter, out businessResult);

                        // Varieties are stored sorted by Name, which is the order the list shows.
                        CurrentItems.CurrentItem.Entity.Varieties = new VarietyCollection(varieties.OrderBy(item => item.Name).ToList());

                        // Sibling crops of the same species that already hold varieties, excluding
                        // the current crop.
                        var cropViewWithSameGrowthStage = this.CurrentItems.Where(crop => crop.CropDescription.BotanicalSpecies.Id == CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id
                                                                                        && crop.Id != CurrentItems.CurrentItem.Id
                                                                                        && crop.Varieties != null);

                        if (!cropViewWithSameGrowthStage.IsNullOrEmpty())
                        {
                            foreach (CropView cropView in cropViewWithSameGrowthStage)
                            {
                                // Update all crop view
                                if (!ListHelper.Compare(cropView.Varieties, CurrentItems.CurrentItem.Varieties))
                                {
                                    // Siblings whose variety lists differ are cleared so they
                                    // reload on their next Variety request, the same rule as for
                                    // growth stages.
                                    cropView.Entity.Varieties = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Failure of the variety load is reported through the module.
                        ThrowBusinessResult(businessResult);
                    }
                }

                // Crop export is loaded only for the CropExport level alone, when the entity has
                // none yet.
                if (cropInfoLevels == CropInfoLevels.CropExport
                    && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Entity != null
                    && CurrentItems.CurrentItem.Entity.CropExport == null)
                {
                    // With no botanical species set (id 0), nothing is loaded and CropExport stays
                    // null.
                    if (CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id != 0)
                    {
                        CropExport cropExport = null;

                        // A crop without a fertilizing crop id gets an empty CropExport, without
                        // calling the service.
                        if (CurrentItems.CurrentItem.CropDescription.FertiCropId == Guid.Empty)
                        {
                            cropExport = new CropExport();
                        }
                        else
                        {
                            var businessResultCropExport = ServiceModel.ServiceProviderHelper<IInputCropService>.Instance.LoadCropExport(CurrentItems.CurrentItem.Id.Value,
                                                                                                                                        CurrentItems.CurrentItem.CropDescription.YieldUnitId,
                                                                                                                                        CurrentItems.CurrentItem.CropDescription.ResidueYieldUnitId,
                                                                                                                                        CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value);
                            // This service call returns its result directly. CheckBusinessResult
                            // receives it before its Value is used.
                            CheckBusinessResult(businessResultCropExport);
                            cropExport = businessResultCropExport.Value;
                        }


                        // Stays null only if the service returns no value, in which case the
                        // entity is left without export data.
                        if (cropExport != null)
                        {
                            // A new CropExport is built and filled only with collections that hold
                            // at least one item. Empty or null residues or meadow exports stay
                            // unset.
                            CurrentItems.CurrentItem.Entity.CropExport = new CropExport();
                            if (cropExport.Residues != null && cropExport.Residues.Count > 0)
                            {
                                CurrentItems.CurrentItem.Entity.CropExport.Residues = new ResiduesCollection(cropExport.Residues);
                            }

                            if (cropExport.MeadowExports != null && cropExport.MeadowExports.Count > 0)
                            {
                                // Meadow exports are copied sorted by Name. Residues keep the
                                // order in which the service returned them.
                                CurrentItems.CurrentItem.Entity.CropExport.MeadowExports = new MeadowExportCollection(cropExport.MeadowExports.OrderBy(item => item.Name).ToList());
                            }

                            // When the fertilizing crop id has changed, the residue and meadow N
                            // values just loaded are blanked.
                            if (_hasFertiCropIdChanged)
                            {
                                if (CurrentItems.CurrentItem.CropExport.Residues != null)
                                {
                                    foreach (var item in CurrentItems.CurrentItem.Entity.CropExport.Residues)
                                    {
                                        item.ResiduesValue = null;
                                    }
                                }

                                if (CurrentItems.CurrentItem.CropExport.MeadowExports != null)
                                {
                                    foreach (var item in CurrentItems.CurrentItem.Entity.CropExport.MeadowExports)
                                    {
                                        item.MeadowExportNValue = null;
                                    }
                                }
                            }
                            // Notifies listeners that the crop view's CropExport has been
                            // replaced.
                            CropView.CropExportProperty.RaiseProperty(CurrentItems.CurrentItem);
                        }
                    }

                    // Applies whether the export came from the service or was created empty, as
                    // long as the crop uses the residue export method.
                    if (CurrentItems.CurrentItem.CropDescription.IsExportMethodWithCropResidue
                        && CurrentItems.CurrentItem.CropExport != null)
                    {
                        CurrentItems.CurrentItem.CropExport.IsExportMethodWithResidue = true;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the crop lookups.
        /// </summary>
        /// <param name="crops">The crops.</param>
        /// <returns></returns>
        BusinessResult InitializeLookups(CropCollection crops)
        {
            // One manager collects every lookup request, and LoadEntities at the end runs them
            // together. All GetEntities calls must come before it.
            LoadingListManager loadingManager = new LoadingListManager(this);
            // Each helper adds a request only for ids it finds among the crops.
            InitializeLookupBotanicalSpecies(crops, loadingManager);
            InitializeLookupCrop(crops, loadingManager);
            InitializeLookupEDISpeciesQualifier(crops, loadingManager);
            InitializeLookupFertiCrop(crops, loadingManager);
            InitializeLookupPACCrop(crops, loadingManager);
            InitializeLookupPACSpecification(crops, loadingManager);
            InitializeLookupAspect(crops, loadingManager);
            InitializeLookupOFAGCrop(crops, loadingManager);
            InitializeLookupNormCrop(crops, loadingManager);

            // Regrowth, residues and fertilizing unit lookups are requested in every case,
            // whatever the crops contain.
            loadingManager.GetEntities(new LookupRegrowthFilter { LoadingLevel = LoadingLevel.Advanced });
            loadingManager.GetEntities(new LookupResiduesFilter { LoadingLevel = LoadingLevel.Advanced });

            // Units are limited to fertilizing usage, visible entries and no-ratio kinds.
            loadingManager.GetEntities(new Common.List.Unit.LookupUnitFilter { UnitUsageKinds = UnitUsageKinds.Fertilizing,
                UnitVisibility = UnitVisibilityKind.VisibleOnly, UnitKinds = UnitKinds.NoRatio, LoadingLevel = LoadingLevel.Advanced });

            // The loading result is returned so that LoadData can merge it and stop on violations.
            return loadingManager.LoadEntities(this);
        }

        private void InitializeLookupAspect(CropCollection crops, LoadingListManager loadingManager)
        {
            // Keeps only aspect ids that are set and not yet held by AspectDataProvider. The set
            // removes duplicates, so three crops sharing one new aspect give one id.
            HashSet<Guid> aspectIds = new HashSet<Guid>(crops.Where(crop => !crop.CropDescription.Aspect.Id.IsNullOrEmpty())
                                                              .Select(crop => crop.CropDescription.Aspect.Id)
                                                              .Where(id => !AspectDataProvider.ContainsKey(id)));
            // When every aspect is already cached, no aspect lookup is added, and AspectFromId in
            // LoadData finds them in the cache.
            if (aspectIds.Any())
            {
                loadingManager.GetEntities(new LookupAspectFilter { LoadingLevel = LoadingLevel.Aspect, IdsToLoad = aspectIds});
            }
        }

        /// <summary>
        /// Initializes the lookup pac crop.
        /// </summary>
        /// <param name="crops">The crops.</param>
        /// <param name="loadingManager">The loading manager.</param>
        private static void InitializeLookupPACCrop(CropCollection crops, LoadingListManager loadingManager)
        {
            // Distinct PAC crop ids of crops that have one. Crops without a PAC crop id add
            // nothing.
            HashSet<Guid> idsPACCrop = new HashSet<Guid>(crops.Where(crop => !crop.CropDescription.PACCropId.IsNullOrEmpty())
                                                              .Select(crop => crop.CropDescription.PACCropId.Value));

            // No request is added to the manager when no crop has a PAC crop id.
            if (idsPACCrop.Any())
            {
                loadingManager.GetEntities(new LookupPACCropFilter { IdsToLoad = idsPACCrop, LoadingLevel = LoadingLevel.Aspect });
            }
        }
    }
}
