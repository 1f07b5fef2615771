/*
 * Sends crop changes from a device sync to the PC format store as outgoing entries, one batch for
 * each sync status. UpdateData first loads the growth stages of each botanical species used by the
 * added and updated crops through GetGrowthStages. It then sends the deleted ids as stub crops,
 * then the added crops, then the updated ones, attaching the loaded stages to each crop. A crop is
 * sent only if its species is a key in that map. The sync context is published on
 * SyncSqlQueryService before any load, and the caller kind stays Sync until the method returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.Data;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.List.Crop
{
    using Crop = Lanlavik.PV.Common.List.Crop.Crop;

    public class SyncPCFormatCropService : SyncPCServiceBase, ISyncPCFormatCropService
    {
        /// <summary>
        /// Returns the input counts and reports every load and send outcome through businessResult;
        /// switchedEntityIds is accepted but not read here.
        /// </summary>
        public override Lanlavik.PV.Sync.UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new UpdateDataResult();

            // Cast is enumerated by the List constructor right away, so an element that is not a
            // Crop throws InvalidCastException here, before any sending starts.
            List<Lanlavik.PV.Common.List.Crop.Crop> addedIn = new List<Lanlavik.PV.Common.List.Crop.Crop>(addedEntities.Cast<Lanlavik.PV.Common.List.Crop.Crop>());
            List<Lanlavik.PV.Common.List.Crop.Crop> updatedIn = new List<Lanlavik.PV.Common.List.Crop.Crop>(updatedEntities.Cast<Lanlavik.PV.Common.List.Crop.Crop>());

            List<Lanlavik.PV.Common.List.Crop.Crop> addedOut = new List<Lanlavik.PV.Common.List.Crop.Crop>();
            List<Lanlavik.PV.Common.List.Crop.Crop> updatedOut = new List<Lanlavik.PV.Common.List.Crop.Crop>();
            List<Lanlavik.PV.Common.List.Crop.Crop> deletedOut = new List<Lanlavik.PV.Common.List.Crop.Crop>();
            // Deleted ids must be boxed Guid values, or this cast throws.
            List<Guid> toDeleteCropIds = new List<Guid>(deletedEntityIds.Cast<Guid>());
            

            PCFormatFromEntityParameters parameters = new PCFormatFromEntityParameters();
            // An explicit cast, so the sync parameters must be a DeviceSyncFilter or this throws
            // InvalidCastException.
            DeviceSyncFilter dsf = (DeviceSyncFilter)syncContext.Parameters;

            BusinessResult<Dictionary<int, GrowthStageCollection>> pcGrowthStagesBR = new BusinessResult<Dictionary<int, GrowthStageCollection>>();
            pcGrowthStagesBR.Value = new Dictionary<int, GrowthStageCollection>();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
            businessResult = new BusinessResult();

            // This must come before GetGrowthStages, which switches LoadingMode on
            // SyncSqlQueryService.CurrentSyncContext.
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            pcGrowthStagesBR = GetGrowthStages(addedIn, updatedIn);
            businessResult.Merge(pcGrowthStagesBR);

            // One parameters object serves all three sends, and only SyncStatus differs between
            // them, so each block sets SyncStatus just before its own call.
            parameters.DeviceSyncFilter = dsf;
            parameters.EntityKind = EntityKind.CropList;
            parameters.PCFormatNode = PCFormatNode.Crop;
            parameters.SyncDirection = SyncMobilityDirection.Outgoing;
            parameters.IsSyncStatusNeeded = true;

            if (toDeleteCropIds.Any())
            {
                foreach (Guid id in toDeleteCropIds)
                {
                    // A deletion needs only the id, so each stub crop carries nothing else.
                    deletedOut.Add(new Crop() { Id = id });
                }
                parameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities<Crop>(parameters, deletedOut, null));
            }

            // envoi pc format ajout entités
            foreach (Crop crop in addedIn)
            {
                GrowthStageCollection currentPcGrowthStages;
                // A crop whose species has no entry in the dictionary is left out of addedOut and
                // is not sent. This happens when its species' load failed.
                if (pcGrowthStagesBR.Value.TryGetValue(crop.CropDescription.BotanicalSpecies.Id, out currentPcGrowthStages))
                {
                    // The species' loaded stages are wrapped in a new collection on each crop
                    // before it is sent.
                    crop.GrowthStages = new GrowthStageCollection(currentPcGrowthStages);
                    addedOut.Add(crop);
                }
            }
            // An empty batch makes no send call.
            if(addedOut.Any())
            {
                parameters.SyncStatus = SyncStatus.Added;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities<Crop>(parameters, addedOut, null));
            }
            
                       

            // envoi pc format update entités
            foreach (Crop crop in updatedIn)
            {
                GrowthStageCollection currentPcGrowthStages;
                if (pcGrowthStagesBR.Value.TryGetValue(crop.CropDescription.BotanicalSpecies.Id, out currentPcGrowthStages))
                {
                    crop.GrowthStages = new GrowthStageCollection(currentPcGrowthStages);
                    updatedOut.Add(crop);
                }
            }
            if (updatedOut.Any())
            {
                parameters.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities<Crop>(parameters, updatedOut, null));
            }

            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // These are the input counts, so an added or updated crop left out for lack of growth
            // stages is still counted.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedIn.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = toDeleteCropIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedIn.Count;

            // This reset is reached only on a normal return.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknown;

            return updateDataResult;
        }

        /// <summary>
        /// Builds a map from botanical species id to its growth stages, with one load for each
        /// distinct species of the added and updated crops. Failed loads are merged into the result
        /// but leave no key.
        /// </summary>
        private static BusinessResult<Dictionary<int, GrowthStageCollection>> GetGrowthStages(List<Crop> addedCrops, List<Crop> updatedCrops)
        {
            List<int> botanicalSpeciesIds = new List<int>();
            BusinessResult<Dictionary<int, GrowthStageCollection>> businessResult = new BusinessResult<Dictionary<int, GrowthStageCollection>>();
            businessResult.Value = new Dictionary<int, GrowthStageCollection>();

            // One filter is reused for every load, and only BotanicalSpeciesId changes between
            // loads.
            GrowthStageFilter gsFilter = new GrowthStageFilter
            {
                RespectThreshold = false,
                FilterInfoLevels = BusinessFilter.FilterInfoLevels.FullInfo,
                DataKinds = DataKinds.PC | DataKinds.Mobility
            };

            // identification des speciesIds
            foreach (Crop addedCrop in addedCrops)
            {
                // The Contains check keeps each id once. For example, added crops of species 5, 5
                // and 7 plus updated crops of 7 and 9 give the list [5, 7, 9] and so three loads.
                if (!botanicalSpeciesIds.Contains(addedCrop.CropDescription.BotanicalSpecies.Id))
                {
                    botanicalSpeciesIds.Add(addedCrop.CropDescription.BotanicalSpecies.Id);
                }
            }
            foreach (Crop updatedCrop in updatedCrops)
            {
                if (!botanicalSpeciesIds.Contains(updatedCrop.CropDescription.BotanicalSpecies.Id))
                {
                    botanicalSpeciesIds.Add(updatedCrop.CropDescription.BotanicalSpecies.Id);
                }
            }

            // remplissage du dictionnaire speciesId, pcGrwothStages
            foreach (int botanicalSpeciesId in botanicalSpeciesIds.Distinct().ToList())
            {
                BusinessResult br = new BusinessResult();
                gsFilter.BotanicalSpeciesId = botanicalSpeciesId;

                // OneShot is set only around this single load, and Normal is restored after each
                // species.
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OneShot;
                GrowthStageCollection pcGrowthStages = new CropDalService().LoadGrowthStages(gsFilter, null, br);
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;

                // The results accumulate, but each species is added to the map when its own load
                // succeeded.
                businessResult.Merge(br);
                if (br.IsSuccess)
                {
                    // The ids are unique, so Add never meets a duplicate key.
                    businessResult.Value.Add(botanicalSpeciesId, pcGrowthStages);
                }
            }

            return businessResult;
        }
    }
}
