/*
 * Moves phytosanitary products between the server store and mobile devices through the PC-format
 * sync tables. LoadData reads device-sent PHYTO rows together with their parent SUPPLY rows,
 * matched by id and limited to phytosanitary supply kinds. UpdateData goes the other way. It first
 * records any id switches. It then writes added, updated and deleted phytos as both PHYTO and
 * SUPPLY rows through InsertPCFormatFromPhytos, and for conflicted updates it also pushes the
 * phytos' uses through SyncPCFormatPhytoUseService. Both public methods set the shared
 * SyncSqlQueryService.CurrentSyncContext to the incoming context before touching data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using SyncWS = Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public class SyncPCFormatPhytoService : SyncServiceBase, ISyncPCFormatPhytoService
    {
        /// <summary>
        /// Reads in the device-to-server direction and hands back the added, updated and deleted
        /// entities that SyncPCFormatService produces. The context is returned as passed in, and
        /// businessResult carries that service's outcome.
        /// </summary>
        public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities, out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
        {
            PV.Common.ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            PV.Common.ParameterHelper.CheckNullParameter(syncContext.Parameters, "syncContext.Parameters");

            // The parameters must be a DeviceSyncFilter; any other type makes this cast throw
            // InvalidCastException.
            var deviceSyncFilter = (Common.Mobility.DeviceSyncFilter)syncContext.Parameters;

            // Set before reading so the SQL queries run by the PC-format service see this sync's
            // context.
            Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Limits the parent SUPPLY rows to the supply kinds that belong to the Phytosanitary
            // category, converted to their stored data values so they can be compared with the
            // SupplyKind attribute.
            Dictionary<Enum, List<string>> criterias = new Dictionary<Enum, List<string>>
            {
                {
                    Common.Mobility.PCFormatSupplyProperty.SupplyKind,
                    PV.Common.EnumHelperPV.GetEnumsForMasterDataValue<Common.Supply.SupplyCategories, Common.SupplyKinds>(Common.Supply.SupplyCategories.Phytosanitary).Select(item => Lanlavik.Data.EnumHelper.GetDataValue<PV.Common.SupplyKinds>(item)).ToList()
                }
            };

            // Each PHYTO row is paired with the SUPPLY row whose id matches. A Phyto is read as a
            // Supply, and both selectors and the comparator use that shared Id, while
            // ApplicationProductId and SupplyId name the id attribute on each node. The first out
            // collection is discarded.
            businessResult = new Mobility.SyncPCFormatService().GetEntitiesFromPCFormat(
                                                new PV.Common.Mobility.EntityFromPCFormatParameters<Common.Supply.Phyto.Phyto, Common.Supply.Supply, Guid>
                                                {
                                                    EntityKind = Common.Mobility.EntityKind.BaseConcept,
                                                    DeviceSyncFilter = deviceSyncFilter,
                                                    ChildPCFormatNode = Common.Mobility.PCFormatNode.PHYTO_Java,
                                                    ParentPCFormatNode = Common.Mobility.PCFormatNode.SUPPLY_Java,
                                                    ChildThresholdConcept = Common.Threshold.ThresholdConcept.Phyto,
                                                    ParentThresholdConcept = Common.Threshold.ThresholdConcept.Phyto,
                                                    ChildIdSelector = (Common.Supply.Phyto.Phyto item) => ((Common.Supply.Supply)item).Id,
                                                    ParentIdSelector = (Common.Supply.Supply item) => item.Id,
                                                    Comparator = (Common.Supply.Phyto.Phyto phyto, Common.Supply.Supply supply) => ((Common.Supply.Supply)phyto).Id == supply.Id,
                                                    SyncDirection = Common.Mobility.SyncMobilityDirection.DeviceWcg,
                                                    ChildIdAttributeName = Common.Mobility.PCFormatPhytoProperty.ApplicationProductId,
                                                    ParentIdAttributeName = Common.Mobility.PCFormatSupplyProperty.SupplyId,
                                                    Criterias = criterias
                                                },
                                                out System.Collections.IEnumerable _,
                                                out addedEntities,
                                                out updatedEntities,
                                                out deletedEntityIds,
                                                connect: null);

            return syncContext;
        }

        /// <summary>
        /// Writes server changes out for the device. Switched ids are handled first, and if that
        /// fails no phyto rows are written at all; the returned counts still reflect the input
        /// lists.
        /// </summary>
        public override SyncWS.UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities, System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out Lanlavik.Data.BusinessResult businessResult)
        {
            PV.Common.ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            PV.Common.ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            PV.Common.ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            PV.Common.ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            SyncWS.UpdateDataResult updateDataResult = new SyncWS.UpdateDataResult();
            // A Phyto is treated as a Supply, so these same objects are added to the supply lists
            // below and end up written under both nodes.
            var addedPhytos = new List<Common.Supply.Phyto.Phyto>(addedEntities.Cast<PV.Common.Supply.Phyto.Phyto>());
            var updatedPhytos = new List<Common.Supply.Phyto.Phyto>(updatedEntities.Cast<PV.Common.Supply.Phyto.Phyto>());
            var deletedPhytos = new List<Common.Supply.Phyto.Phyto>();

            var addedSupplies = new List<Common.Supply.Supply>();
            var updatedSupplies = new List<Common.Supply.Supply>();
            var deletedSupplies = new List<Common.Supply.Supply>();

            var uses = new List<Common.Supply.Phyto.PhytoUse>();
            // ManageSwitchEntityIds also appends to this list, so switched ids are deleted and
            // counted along with the others.
            var deletedPhytoIds = new List<Guid>(deletedEntityIds.Cast<Guid>());

            var genericParameters = new Common.Mobility.PCFormatFromEntityParameters();
            var deviceSyncFilter = (Common.Mobility.DeviceSyncFilter)syncContext.Parameters;
            businessResult = new Lanlavik.Data.BusinessResult();
            var syncPCFormatService = new Mobility.SyncPCFormatService();

            Common.Sync.SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Marks the ambient service context as a mobility call while the writes run; it is set
            // back to Undefined just before returning.
            Common.ServiceContextPV.Current.CallerKind = Common.ServiceCallerKind.Mobility;

            genericParameters.DeviceSyncFilter = deviceSyncFilter;
            genericParameters.EntityKind = Common.Mobility.EntityKind.BaseConcept;
            genericParameters.SyncDirection = Common.Mobility.SyncMobilityDirection.WcgDevice;

            // Example: a single pair {A → B} adds A to the deletions and records that the device
            // should replace A with B.
            if (switchedEntityIds.Any())
            {
                businessResult.Merge(ManageSwitchEntityIds(switchedEntityIds, deletedPhytoIds, deviceSyncFilter));
            }

            // Every status reuses the same parameters object, so SyncStatus is set just before
            // each call to InsertPCFormatFromPhytos.
            if (businessResult.IsSuccess)
            {
                if (addedPhytos.Any())
                {
                    foreach (var phyto in addedPhytos)
                    {
                        addedSupplies.Add(phyto);
                    }

                    genericParameters.SyncStatus = Common.Mobility.SyncStatus.Added;

                    businessResult.Merge(InsertPCFormatFromPhytos(genericParameters, addedPhytos, addedSupplies, connect: null));
                }

                if (updatedPhytos.Any())
                {
                    foreach (var phyto in updatedPhytos)
                    {
                        updatedSupplies.Add(phyto);

                        // Uses are collected only from updated phytos and are sent on only when
                        // the context is resolving conflicted data.
                        if (phyto.PhytoUses != null && phyto.PhytoUses.Any())
                        {
                            uses.AddRange(phyto.PhytoUses);
                        }
                    }

                    genericParameters.SyncStatus = Common.Mobility.SyncStatus.Updated;

                    businessResult.Merge(InsertPCFormatFromPhytos(genericParameters, updatedPhytos, updatedSupplies, connect: null));

                    // Runs only after the phyto rows were written without error.
                    if (businessResult.IsSuccess && syncContext.IsUpdatingConflictedData && uses.Any())
                    {
                        // The use service works on a deep copy whose SyncConcept is PhytoUse, so
                        // the caller's context keeps its own concept. It gets empty added, deleted
                        // and switched collections, so only the collected uses are written, as
                        // updates.
                        SyncContext useSyncContext = Data.CloneableManager.DeepCopy(syncContext);
                        useSyncContext.SyncConcept = Common.Sync.SyncConcept.PhytoUse;

                        // Update the "Uses", because if there is conflict we need to update the use too
                        new SyncPCFormatPhytoUseService().UpdateData(useSyncContext, new List<Common.Supply.Phyto.PhytoUse>(), uses, new List<Guid>(), new Dictionary<object, object>(), out Lanlavik.Data.BusinessResult useBusinessResult);
                        businessResult.Merge(useBusinessResult);

                        // We need to tell the device update the history number
                        if (businessResult.IsSuccess)
                        {
                            // Registers the PhytoUse concept against this device history entry,
                            // next to the use rows just written.
                            businessResult.Merge(syncPCFormatService.AddSyncDevicePCFormatConcept(genericParameters.DeviceSyncFilter.SyncDeviceHistoryId, Common.Sync.SyncConcept.PhytoUse));
                        }
                    }
                }

                if (deletedPhytoIds.Any())
                {
                    // The device needs only ids to delete, so each id becomes a bare Phyto stub
                    // and a bare Supply stub with nothing else set.
                    foreach (var id in deletedPhytoIds)
                    {
                        deletedPhytos.Add(new Common.Supply.Phyto.Phyto { Id = id });
                        deletedSupplies.Add(new Common.Supply.Supply { Id = id });
                    }

                    genericParameters.SyncStatus = Common.Mobility.SyncStatus.Deleted;

                    businessResult.Merge(InsertPCFormatFromPhytos(genericParameters, deletedPhytos, deletedSupplies, connect: null));
                }
            }

            // Counts come from the input lists, not from what was actually written;
            // DeletedEntitiesCount includes switched ids.
            updateDataResult.SynchronizedElementsInfos = new SyncWS.SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedPhytos.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedPhytoIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedPhytos.Count;

            Common.ServiceContextPV.Current.CallerKind = Common.ServiceCallerKind.Undefined;

            return updateDataResult;
        }

        /// <summary>
        /// Adds every switched key to the phyto deletions and stores one SyncDeviceSwitchedId per
        /// pair under the current device history. Keys must be boxed Guids or the cast throws; keys
        /// and values are stored as their ToString text.
        /// </summary>
        private static Lanlavik.Data.BusinessResult ManageSwitchEntityIds(Dictionary<object, object> switchedEntityIds, List<Guid> deletedPhytoIds, Common.Mobility.DeviceSyncFilter deviceSyncFilter)
        {
            deletedPhytoIds.AddRange(switchedEntityIds.Select(item => (Guid)item.Key));
            var switchedPhytoIdsForDevice = new List<Common.Sync.SyncDeviceSwitchedId>();

            foreach (var item in switchedEntityIds)
            {
                var syncDeviceSwitchedId = new PV.Common.Sync.SyncDeviceSwitchedId();
                syncDeviceSwitchedId.Id = Guid.NewGuid();
                syncDeviceSwitchedId.SyncDeviceHistoryId = deviceSyncFilter.SyncDeviceHistoryId;
                syncDeviceSwitchedId.SwitchedId = item.Key.ToString();
                syncDeviceSwitchedId.KeptId = item.Value.ToString();
                syncDeviceSwitchedId.Concept = PV.Common.Concept.Supply;

                switchedPhytoIdsForDevice.Add(syncDeviceSwitchedId);
            }

            Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            // The DAL reports its errors into this businessResult, which is what the method
            // returns.
            var syncDeviceDAL = new Mobility.SyncDeviceDAL(null, businessResult);
            syncDeviceDAL.AddSyncDeviceSwitchedIds(switchedPhytoIdsForDevice);

            return businessResult;
        }

        /// <summary>
        /// Writes phytos under the PHYTO node and supplies under the SUPPLY node, merging both
        /// results. It overwrites PCFormatNode and IsSyncStatusNeeded on the caller's parameters
        /// object, while the caller's SyncStatus, filter and direction carry through. An empty list
        /// skips its node.
        /// </summary>
        private static Lanlavik.Data.BusinessResult InsertPCFormatFromPhytos(Common.Mobility.PCFormatFromEntityParameters pcFormatFromEntityParameters, List<Common.Supply.Phyto.Phyto> phytos, List<PV.Common.Supply.Supply> supplies, Progiciel.Data.Connect connect)
        {
            Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            var syncPCFormatService = new Mobility.SyncPCFormatService();

            if (phytos.Any())
            {
                pcFormatFromEntityParameters.PCFormatNode = Common.Mobility.PCFormatNode.PHYTO_Java;
                // Only the SUPPLY rows carry a sync status; the PHYTO rows for the same ids are
                // written without one.
                pcFormatFromEntityParameters.IsSyncStatusNeeded = false;

                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, phytos, connect));
            }

            if (supplies.Any())
            {
                pcFormatFromEntityParameters.PCFormatNode = Common.Mobility.PCFormatNode.SUPPLY_Java;
                pcFormatFromEntityParameters.IsSyncStatusNeeded = true;

                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, supplies, connect));
            }

            return businessResult;
        }
    }
}
