/*
 * Moves other supplies between the server and PC Format files, in both directions of a
 * synchronisation. LoadData casts the context parameters to a device filter and asks
 * SyncPCFormatService to read the other-supply node, returning added, updated and deleted sets
 * through out parameters. UpdateData takes those three sets, wraps them as Supply rows and writes
 * each non-empty set through one shared parameter object whose SyncStatus is switched between
 * calls. Both methods set SyncSqlQueryService.CurrentSyncContext to the given context before any
 * other work.
 */
namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Supply.OtherSupply;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Mobility;
    using Lanlavik.PV.Sync;

    /// <summary>
    /// Service de chargement des autres fournitures depuis PC Format
    /// </summary>
    public class SyncPCFormatOtherSupplyService : SyncServiceBase, ISyncPCFormatOtherSupplyService
    {
        #region Methods
        /// <inheritdoc cref="ISyncServiceBase.LoadData"/>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(syncContext.Parameters, nameof(syncContext.Parameters));

            // Hard cast: Parameters must be a DeviceSyncFilter, otherwise an InvalidCastException
            // is thrown after the null check passes.
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

            // On positionne le contexte de synchro pour supporter les fonctionnalités multi-périodes
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // The only complementary value given to the loader: the SupplyKindId property mapped
            // to the data values of the supply kinds that EnumHelperPV links to
            // SupplyCategories.OtherSupply.
            Dictionary<Enum, List<string>> complementaryValues = new Dictionary<Enum, List<string>>
            {
                {
                    PCFormatSupplyProperty.SupplyKindId,
                    EnumHelperPV.GetEnumsForMasterDataValue<SupplyCategories, SupplyKinds>(SupplyCategories.OtherSupply).Select(item => item.GetDataValue()).ToList()
                }
            };
            // Loads in the Pda direction, keyed on each entity's Guid Id; the loadedEntities
            // output is not used, so only the three change sets and businessResult leave the
            // method.
            businessResult = new SyncPCFormatService().GetEntitiesFromPCFormat<Common.Supply.OtherSupply.OtherSupply, Guid>(EntityKind.PCFormatMilkRationSupply, deviceSyncFilter, null, PCFormatNode.SupplyOtherSupply, ThresholdConcept.NumberOfOtherSupply, item => item.Id, SyncMobilityDirection.Pda, PCFormatSupplyProperty.Id, complementaryValues, out IEnumerable loadedEntities, out addedEntities, out updatedEntities, out deletedEntityIds, null);
            // The same context instance that came in is returned.
            return syncContext;
        }

        /// <inheritdoc cref="ISyncServiceBase.UpdateData"/>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Vérification des paramètres
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            UpdateDataResult updateDataResult = new UpdateDataResult();
            // Cast throws if any element is not an OtherSupply; copying into lists means each
            // source enumerable is read only once.
            List<Common.Supply.OtherSupply.OtherSupply> addedOtherSupplies = new List<Common.Supply.OtherSupply.OtherSupply>(addedEntities.Cast<Common.Supply.OtherSupply.OtherSupply>());
            List<Common.Supply.OtherSupply.OtherSupply> updatedOtherSupplies = new List<Common.Supply.OtherSupply.OtherSupply>(updatedEntities.Cast<Common.Supply.OtherSupply.OtherSupply>());

            List<Common.Supply.Supply> addedSupplies = new List<Common.Supply.Supply>();
            List<Common.Supply.Supply> updatedSupplies = new List<Common.Supply.Supply>();
            List<Common.Supply.Supply> deletedSupplies = new List<Common.Supply.Supply>();

            // Deleted items arrive as boxed Guid ids, so Cast fails on any element that is not a
            // Guid.
            List<Guid> deletedOtherSupplyIds = new List<Guid>(deletedEntityIds.Cast<Guid>());
            PCFormatFromEntityParameters pcFormatFromEntityParameters = new PCFormatFromEntityParameters();
            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

            // On positionne le contexte de synchro pour supporter les fonctionnalités multi-périodes
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // Caller kind is set to DotNet for the PC Format writes and set back to None just
            // before returning.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.DotNet;

            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            pcFormatFromEntityParameters.DeviceSyncFilter = deviceSyncFilter;

            // These four settings stay fixed for the three writes below, in the Local direction
            // rather than the Pda direction used by LoadData; only SyncStatus changes.
            pcFormatFromEntityParameters.EntityKind = EntityKind.PCFormatMilkRationSupply;
            pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.SupplyOtherSupply;
            pcFormatFromEntityParameters.SyncDirection = SyncMobilityDirection.Local;
            pcFormatFromEntityParameters.IsSyncStatusNeeded = true;

            businessResult = new BusinessResult();

            // Conversion des added en Supply
            foreach (Common.Supply.OtherSupply.OtherSupply otherSupply in addedOtherSupplies)
            {
                // Each OtherSupply is added as its Supply base type; the same object is passed,
                // not a copy.
                addedSupplies.Add(otherSupply);
            }

            if (addedSupplies.Any())
            {
                // SyncStatus has to be set right before each call because one parameter object is
                // shared by the add, update and delete writes.
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.New;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, addedSupplies, null));
            }

            // Conversion des updated en Supply
            foreach (Common.Supply.OtherSupply.OtherSupply otherSupply in updatedOtherSupplies)
            {
                updatedSupplies.Add(otherSupply);
            }

            if (updatedSupplies.Any())
            {
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Updated;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, updatedSupplies, null));
            }

            // Conversion des deleted en Supply
            foreach (Guid supplyId in deletedOtherSupplyIds)
            {
                // A deletion carries only its id, so a bare Supply holding just the Id is built
                // for each deleted Guid.
                deletedSupplies.Add(new Common.Supply.Supply { Id = supplyId });
            }

            // Empty sets skip their call, e.g. two added, zero updated and one deleted item gives
            // two writes, with New then Deleted.
            if (deletedSupplies.Any())
            {
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.Deleted;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, deletedSupplies, null));
            }

            // Counts come from the input lists, not from the writes, so three added items are
            // reported as three even when businessResult holds violations; that result leaves only
            // through the out parameter.
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos { AddedEntitiesCount = addedOtherSupplies.Count, DeletedEntitiesCount = deletedOtherSupplyIds.Count, UpdatedEntitiesCount = updatedOtherSupplies.Count };
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;
            return updateDataResult;
        }
        #endregion
    }
}
