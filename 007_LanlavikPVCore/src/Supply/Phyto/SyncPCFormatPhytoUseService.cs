/*
 * Writes phyto uses from the server to a mobile device. UpdateData first loads and caches the ids
 * of volume units. For legacy Json devices it then writes per-status rows to the USE PC-format
 * node, zeroing doses whose unit is a volume. For JsonOut devices it instead serializes all
 * changes into one gzipped package stored under the device's sync history. The cache lives in
 * _volumeUnitIds on the instance and is read by CheckApprovedDose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using SyncWS = Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public class SyncPCFormatPhytoUseService : SyncServiceBase, ISyncPCFormatPhytoUseService
    {
        /// <summary>
        /// Ids of units whose kind is Volume. It stays null until a load succeeds with at least one
        /// unit and stays null if loading fails; later calls then retry, and until then
        /// CheckApprovedDose changes nothing.
        /// </summary>
        private List<Guid> _volumeUnitIds;

        /// <summary>
        /// Unlike the phyto service, this method does not gate on businessResult: a failed unit
        /// load is merged, but the writes below still run. Counts are taken from the input lists.
        /// Any DeviceSyncKind other than Json and JsonOut throws NotImplementedException.
        /// </summary>
        public override SyncWS.UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
        {
            PV.Common.ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            PV.Common.ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            PV.Common.ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            PV.Common.ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            SyncWS.UpdateDataResult updateDataResult = new SyncWS.UpdateDataResult();
            // The cast throws if any element is not a PhytoUse.
            var addedPhytoUses = new List<Common.Supply.Phyto.PhytoUse>(addedEntities.Cast<Common.Supply.Phyto.PhytoUse>());
            var updatedPhytoUses = new List<Common.Supply.Phyto.PhytoUse>(updatedEntities.Cast<Common.Supply.Phyto.PhytoUse>());
            var deletedPhytoUses = new List<Common.Supply.Phyto.PhytoUse>();

            var deletedPhytoUseIds = new List<Guid>(deletedEntityIds.Cast<Guid>());

            var genericParameters = new Common.Mobility.PCFormatFromEntityParameters();
            var deviceSyncFilter = (Common.Mobility.DeviceSyncFilter)syncContext.Parameters;
            businessResult = new Lanlavik.Data.BusinessResult();
            var syncPCFormatService = new Mobility.SyncPCFormatService();

            Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;

            Common.ServiceContextPV.Current.CallerKind = Common.ServiceCallerKind.Mobility;

            genericParameters.DeviceSyncFilter = deviceSyncFilter;
            genericParameters.EntityKind = Common.Mobility.EntityKind.BaseConcept;
            genericParameters.PCFormatNode = Common.Mobility.PCFormatNode.USE_Java;
            genericParameters.SyncDirection = Common.Mobility.SyncMobilityDirection.WcgDevice;
            genericParameters.IsSyncStatusNeeded = true;

            // The Mobilty loading mode applies only to the unit query and is reset right after it.
            Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode = Common.Sync.LoadingMode.Mobilty;

            if (_volumeUnitIds == null)
            {
                var unitBusinessResult = new Lanlavik.Data.BusinessResult();
                var units = new List.Unit.UnitDalService().LoadUnits(new Common.List.Unit.UnitFilter { DefaultFilterSettings = new Common.Settings.DefaultFilterSettings(), UnitInfoLevel= PV.Common.List.Unit.UnitsInfoLevels.Medium }, unitBusinessResult);

                businessResult.Merge(unitBusinessResult);

                if (businessResult.IsSuccess && units != null && units.Any())
                {
                    _volumeUnitIds = units.Where(x => x.UnitKind == Common.List.Unit.UnitKinds.Volume).Select(x => x.Id).ToList();
                }
            }

            Common.Sync.SyncSqlQueryService.CurrentSyncContext.LoadingMode = Common.Sync.LoadingMode.Undefined;

            switch (deviceSyncFilter.DeviceSyncKind)
            {
                // Legacy json
                case Common.Mobility.DeviceSyncKind.Json:
                    if (addedPhytoUses.Any())
                    {
                        // CheckApprovedDose edits the use objects in place, so the caller's
                        // entities keep the zeroed doses afterwards.
                        CheckApprovedDose(addedPhytoUses);

                        genericParameters.SyncStatus = Common.Mobility.SyncStatus.Added;
                        businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(genericParameters, addedPhytoUses, connect: null));
                    }

                    if (updatedPhytoUses.Any())
                    {
                        CheckApprovedDose(updatedPhytoUses);

                        genericParameters.SyncStatus = Common.Mobility.SyncStatus.Updated;
                        businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(genericParameters, updatedPhytoUses, connect: null));
                    }

                    if (deletedPhytoUseIds.Any())
                    {
                        foreach (var id in deletedPhytoUseIds)
                        {
                            // Deletions need only the id, so each id becomes a PhytoUse stub with
                            // nothing else set.
                            deletedPhytoUses.Add(new Common.Supply.Phyto.PhytoUse { Id = id });
                        }

                        genericParameters.SyncStatus = Common.Mobility.SyncStatus.Deleted;
                        businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(genericParameters, deletedPhytoUses, connect: null));
                    }
                    break;
                // Json Out
                case Common.Mobility.DeviceSyncKind.JsonOut:
                    // All three change sets go into a single payload; doses are not zeroed on this
                    // path.
                    var syncPhytoUses = SyncPhytoUseConverter.Convert(addedPhytoUses, updatedPhytoUses, deletedPhytoUseIds);

                    // The serializer is chosen from the device's sync kind, which is always
                    // JsonOut in this branch.
                    var syncPhytoUsesSerializer = new Common.Sync.SyncDeviceSerializerSelector { DeviceSyncKind = deviceSyncFilter.DeviceSyncKind }.Select();

                    using (var outMemoryStream = new MemoryStream())
                    {
                        syncPhytoUsesSerializer.Serialize(syncPhytoUses, outMemoryStream);

                        // Serialize leaves the position at the end, so the stream is rewound for
                        // the compressor to read the whole payload.
                        outMemoryStream.Position = 0;
                        // Write on database with wide stream
                        using (var writeMemoryStream = new MemoryStream(Common.GZipHelper.Compress(outMemoryStream)))
                        {
                            // Stores the compressed bytes as the next numbered Uses package for
                            // this device history. The response is disposed once its
                            // BusinessResult has been merged.
                            using (var streamResponse = Mobility.SyncDeviceHistoryStreamingService.AddJsonOutWithPackageNumberAutoIncrement(deviceSyncFilter.SyncDeviceHistoryId, Mobility.SmartphoneConcepts.Uses, writeMemoryStream))
                            {
                                businessResult.Merge(streamResponse.Br);
                            }
                        }
                    }

                    break;
                default:
                    throw new NotImplementedException();
            }

            updateDataResult.SynchronizedElementsInfos = new SyncWS.SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedPhytoUses.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedPhytoUseIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedPhytoUses.Count;

            Common.ServiceContextPV.Current.CallerKind = Common.ServiceCallerKind.Undefined;

            return updateDataResult;
        }

        /// <summary>
        /// V36189- Il est possible d'enregistrer une utilisation avec une dose approuvée en volume (l ou ml) même si le produit a un conditionnement en poids (g ou kg).<br/>
        /// Cela entraine l'affichage de 0.11794280792724525118 kg sur le produit (GC-1008935 OUVRAGE 60ML KO), or à l'import sur le PC, c'est javascript qui prend le pas dans la lecture de la dose (la valeur la plus basse) et il ressort 0.<br/>
        /// DONC :<br/>
        /// - On met 0 dans la dose minimale et la dose approuvée des utilisations dont l'unité de dose est une unité de volume<br/>
        /// </summary>
        /// <param name="phytoUses">La liste contenant des utilisations de phyto</param>
        private void CheckApprovedDose(List<Common.Supply.Phyto.PhytoUse> phytoUses)
        {
            // A cause de V50532 - Les uses en u/ht ne s'importent pas, on modifie juste les motifs de la V36189
            foreach (var use in phytoUses)
            {
                // A use whose dose denominator is a volume unit has both doses cleared; for
                // example, ApprovedDose 1.5 and MinimalDose 0.8 both become 0. Other uses are left
                // untouched, and so is every use while the cache is null.
                if (_volumeUnitIds != null && _volumeUnitIds.Contains(use.DenominatorUnitId))
                {
                    use.ApprovedDose = 0;
                    // default(decimal) is 0, so both doses end at zero.
                    use.MinimalDose = default(decimal);
                }
            }
        }
    }
}
