/*
 * Sends growth stage changes from a device sync to the PC format store, and also sends the crops
 * those stages belong to when the store lacks them. Deleted ids go out first as stub stages. For
 * added stages, the crops matching the sync filter are loaded. Those sharing a species with an
 * added stage and not already in the store are passed to SyncPCFormatCropService.UpdateData, and
 * only then are the added stages sent. Updated stages follow as their own batch, and the reported
 * counts are the input counts.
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

    public class SyncPCFormatGrowthStageService : SyncPCServiceBase, ISyncPCFormatGrowthStageService
    {
        public override Lanlavik.PV.Sync.UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            UpdateDataResult updateDataResult = new UpdateDataResult(); // résultat retourné
            List<GrowthStage> addedIn = new List<GrowthStage>(addedEntities.Cast<GrowthStage>()); // stades ajoutés dont on ne connait pas l'origine
            List<GrowthStage> updatedIn = new List<GrowthStage>(updatedEntities.Cast<GrowthStage>()); // stades modifiés dont on ne connait pas l'origine
            List<GrowthStage> deletedOut = new List<GrowthStage>(); // stades à supprimer dont on connait l'origine et à renvoyer
            // Deleted ids must be boxed Guid values, or this cast throws.
            List<Guid> toDeleteGrowthStageIds = new List<Guid>(deletedEntityIds.Cast<Guid>());

            List<Crop> cropsToInsert = new List<Crop>();

            PCFormatFromEntityParameters parameters = new PCFormatFromEntityParameters();
            // An explicit cast, so the sync parameters must be a DeviceSyncFilter.
            DeviceSyncFilter dsf = (DeviceSyncFilter)syncContext.Parameters;
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();
            businessResult = new BusinessResult();
            // The filter includes crops hidden from the list, asks for full info and is limited by
            // the sync's own parameters.
            CropFilter cf = new CropFilter();

            {
                cf.DisplayOnlyVisibleInList = false;
                cf.FilterInfoLevels = BusinessFilter.FilterInfoLevels.FullInfo;
                cf.SyncFilter = syncContext.Parameters;
            }

            SyncSqlQueryService.CurrentSyncContext = syncContext;
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

            parameters.DeviceSyncFilter = dsf;
            parameters.EntityKind = EntityKind.CropList;
            parameters.PCFormatNode = PCFormatNode.GrowthStage;
            parameters.SyncDirection = SyncMobilityDirection.Outgoing;
            parameters.IsSyncStatusNeeded = true;

            if (toDeleteGrowthStageIds.Any())
            {
                foreach (Guid id in toDeleteGrowthStageIds)
                {
                    // A deletion needs only the id, so each stub stage carries nothing else.
                    deletedOut.Add(new GrowthStage() { Id = id });
                }
                parameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities<GrowthStage>(parameters, deletedOut, null));
            }

            if (addedIn.Any())
            {
              // 1ère étape : gestion des cultures absentes de la SYS

                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OneShot;
                // OneShot set just above stays in force through this load, the existence check and
                // the nested crop update, until Normal is set after this block.
                CropCollection crops = CropDalService.LoadCrops(cf, null, businessResult);

                foreach (GrowthStage growthStage in addedEntities)
                {
                    // Collects the crops of the stage's species that are not yet collected. For
                    // example, stages of species 3, 3 and 8 add species 3's crops on the first
                    // pass, nothing on the second and species 8's crops on the third.
                    cropsToInsert.AddRange(crops.Where(crop => (crop.CropDescription.BotanicalSpecies.Id == growthStage.BotanicalSpeciesId) && (!cropsToInsert.Contains(crop))).ToList());
                }

                if (cropsToInsert.Any()) 
                {
                    // recopier la liste dans un go : lesquels sont déjà dans la SYS ?
                    BusinessResult<List<Guid>> existingsCropIdsBR = syncPCFormatService.GetExistingIds<Guid>(cropsToInsert.Select(x => x.Id.Value).ToList(),
                    PCFormatNode.Crop, dsf.SyncDeviceHistoryId, PCFormatCropProperty.Id.ToString(), parameters.SyncDirection);
                
                    // The returned list holds the ids among these crops that the store already has
                    // for the Crop node.
                    businessResult.Merge(existingsCropIdsBR);
                    // This tests the accumulated result, so a failure anywhere earlier, such as in
                    // the deletion send or the crop load, also skips sending the missing crops.
                    if(businessResult.IsSuccess)
                    {
                        if (existingsCropIdsBR.Value != null) 
                        {
                            // supprimer du 2em go les crops déjà dans la SYS
                            cropsToInsert.RemoveAll(crop => existingsCropIdsBR.Value.Contains(crop.Id.Value));

                            // What remains are crops the store lacks; the crop service attaches
                            // their growth stages and sends them.
                            SyncPCFormatCropService updFromPcFormCropService = new SyncPCFormatCropService();
                            BusinessResult updateEntFromPcFormatBR;

                            // The missing crops go in as updated entities, so they are sent with
                            // SyncStatus.Updated; the returned UpdateDataResult is not used, only
                            // its business result.
                            updFromPcFormCropService.UpdateData(syncContext,
                                new List<Crop>(),
                                cropsToInsert,
                                new List<Crop>(), switchedEntityIds, out updateEntFromPcFormatBR);

                            businessResult.Merge(updateEntFromPcFormatBR);
                        }
                    } 
                    
                }
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;

              // 2ème étape : envoi de l'information au PS
                parameters.SyncStatus = SyncStatus.Added;
                // Added stages go out only after their missing crops have been handled.
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities<GrowthStage>(parameters, addedIn, null));
            }

            if (updatedIn.Any())
            {
                parameters.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities<GrowthStage>(parameters, updatedIn, null));
            }

            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            // These are the input counts, whatever happened to the crop step.
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedIn.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = toDeleteGrowthStageIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedIn.Count;

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Unknown;

            return updateDataResult;
        }
    }
}
