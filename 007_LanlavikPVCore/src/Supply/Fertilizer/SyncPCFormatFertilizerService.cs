/*
 * Synchronises fertilizer supplies between the server and mobile devices through a PC-format
 * exchange. LoadData reads what the device sent, limited to supply kinds in the fertilizer
 * category. It then normalises new fertilizers and copies stored recognition ids and approval
 * flags onto updated ones. UpdateData works the other way, writing deletes, then inserts, then
 * updates, each as a fertilizer node and as its parent supply node. Both methods set the static
 * SyncSqlQueryService.CurrentSyncContext, which MergeFertilizer later reads and briefly switches
 * to full loading mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;
using static Lanlavik.PV.Common.EnumHelperPV;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Class which implements the sync fertilizer service.
    /// </summary>
    public class SyncPCFormatFertilizerService : SyncServiceBase, ISyncPCFormatFertilizerService
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncPCFormatFertilizerService"/> class.
        /// </summary>
        public SyncPCFormatFertilizerService()
        {
        }

        #endregion Constructors

        #region Methods

        #region Public Methods

        /// <summary>
        /// Load entities to insert and update on Device
        /// </summary>
        /// <param name="syncContext">The synchronization context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="businessResult">OUT Business results</param>
        /// <returns>the synchronization context</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(syncContext.Parameters, "syncContext.Parameters");

            // The cast assumes the parameters are a DeviceSyncFilter; any other type throws
            // InvalidCastException.
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;
            // This must be set before any query runs, because MergeFertilizer reads and
            // temporarily changes this shared static context.
            SyncSqlQueryService.CurrentSyncContext = syncContext;

            // Only device rows whose supply kind id equals the data value of a kind under the
            // FertilizerSupply category are read.
            Dictionary<Enum, List<string>> criterias = new Dictionary<Enum, List<string>>
            {
                {
                    PCFormatSupplyProperty.SupplyKindId,
                        EnumHelperPV.GetEnumsForMasterDataValue<SupplyCategories, SupplyKinds>(SupplyCategories.FertilizerSupply).Select(item => item.GetDataValue()).ToList()
                }
            };

            // The fertilizer is the child node and the supply its parent. They are paired by equal
            // Id, so a fertilizer and its supply share one Guid.
            EntityFromPCFormatParameters<Common.Supply.Fertilizer.Fertilizer, Common.Supply.Supply, Guid> entityFromPCFormatParameters
                = new EntityFromPCFormatParameters<Common.Supply.Fertilizer.Fertilizer, Common.Supply.Supply, Guid>
                {
                    EntityKind = EntityKind.Supply,
                    DeviceSyncFilter = deviceSyncFilter,
                    ChildPCFormatNode = PCFormatNode.FertilizerSupply,
                    ParentPCFormatNode = PCFormatNode.Supply,
                    ChildThresholdConcept = ThresholdConcept.FertilizerSupply,
                    ParentThresholdConcept = ThresholdConcept.FertilizerSupply,
                    ChildIdSelector = item => item.Id,
                    ParentIdSelector = item => item.Id,
                    Comparator = (fertilizer, supply) => fertilizer.Id == supply.Id,
                    SyncDirection = SyncMobilityDirection.SmartphoneInsert,
                    ChildIdAttributeName = PCFormatFertilizerProperty.Guid,
                    ParentIdAttributeName = PCFormatSupplyProperty.Guid,
                    Criterias = criterias
                };

            SyncPCFormatService syncPCFormatService = new SyncPCFormatService();

            IEnumerable childEntitiesOnDevice;
            businessResult = syncPCFormatService.GetEntitiesFromPCFormat(
                entityFromPCFormatParameters, out childEntitiesOnDevice,
                out addedEntities, out updatedEntities, out deletedEntityIds);

            // Each element of addedEntities is assumed to be a Fertilizer. Each new fertilizer
            // gets an empty CuadernoInfo and a fresh RecognitionId.
            foreach (Common.Supply.Fertilizer.Fertilizer insertedFertilizer in addedEntities)
            {
                insertedFertilizer.CuadernoInfo = new FertilizerCuadernoInfo();
                insertedFertilizer.RecognitionId = Guid.NewGuid();

                // For any kind other than mineral, digestate or compost that has at least one
                // component data set, only the first set is kept and its harvest year is cleared.
                if (insertedFertilizer.SupplyDescription.SupplyKindId != Convert.ToInt32(SupplyKinds.Mineral.StringValueOf(), CultureInfo.CurrentCulture) &&
                    insertedFertilizer.SupplyDescription.SupplyKindId != Convert.ToInt32(SupplyKinds.Digestate.StringValueOf(), CultureInfo.InvariantCulture) &&
                    insertedFertilizer.SupplyDescription.SupplyKindId != Convert.ToInt32(SupplyKinds.Compost.StringValueOf(), CultureInfo.InvariantCulture) &&
                    insertedFertilizer.ComponentDataSets.Count > 0)
                {
                    if (insertedFertilizer.ComponentDataSets.Count > 1)
                    {
                        // Example: with 3 component data sets, RemoveRange(1, 2) drops the second
                        // and third and keeps index 0.
                        insertedFertilizer.ComponentDataSets.RemoveRange(1, insertedFertilizer.ComponentDataSets.Count - 1);
                    }

                    insertedFertilizer.ComponentDataSets[0].HarvestYearId = null;
                }

                // The default livestock origin is applied to every added fertilizer, whatever its
                // kind.
                FertilizerRule.SetDefaultFertilizerLivestockOrigin(insertedFertilizer);
            }

            // The as-cast gives null when updatedEntities is not a List of Fertilizer.
            // MergeFertilizer then returns at once, so no stored values are copied.
            businessResult.Merge(MergeFertilizer(updatedEntities as List<Common.Supply.Fertilizer.Fertilizer>));

            // This runs after the merge. Every updated fertilizer gets a new, empty CuadernoInfo,
            // replacing whatever the device sent.
            foreach (object updatedEntity in updatedEntities)
            {
                ((Common.Supply.Fertilizer.Fertilizer)updatedEntity).CuadernoInfo = new FertilizerCuadernoInfo();
            }

            // The same context that was passed in is returned; the loaded entities leave only
            // through the out parameters.
            return syncContext;
        }

        /// <summary>
        /// Writes the added, updated and deleted fertilizers to the PC format for the device.
        /// </summary>
        /// <param name="syncContext">The synchronization context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="switchedEntityIds">The switch entity ids.</param>
        /// <param name="businessResult">OUT Business results</param>
        /// <returns>the updated data result</returns>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, nameof(syncContext));
            ParameterHelper.CheckNullParameter(addedEntities, nameof(addedEntities));
            ParameterHelper.CheckNullParameter(updatedEntities, nameof(updatedEntities));
            ParameterHelper.CheckNullParameter(deletedEntityIds, nameof(deletedEntityIds));

            UpdateDataResult updateDataResult = new UpdateDataResult();
            // The entities are copied into typed lists. Cast throws when an element is not a
            // Fertilizer, and deleted ids must all be Guids.
            List<Common.Supply.Fertilizer.Fertilizer> addedFertilizers = new List<Common.Supply.Fertilizer.Fertilizer>(addedEntities.Cast<Common.Supply.Fertilizer.Fertilizer>());
            List<Common.Supply.Fertilizer.Fertilizer> updatedFertilizers = new List<Common.Supply.Fertilizer.Fertilizer>(updatedEntities.Cast<Common.Supply.Fertilizer.Fertilizer>());
            List<Common.Supply.Fertilizer.Fertilizer> deletedFertilizers = new List<Common.Supply.Fertilizer.Fertilizer>();
            List<Common.Supply.Supply> suppliesToinsert = new List<Common.Supply.Supply>();
            List<Common.Supply.Supply> suppliesToupdate = new List<Common.Supply.Supply>();
            List<Common.Supply.Supply> suppliesTodelete = new List<Common.Supply.Supply>();
            List<Guid> deletedFertilizerIds = new List<Guid>(deletedEntityIds.Cast<Guid>());
            PCFormatFromEntityParameters pcFormatFromEntityParameters = new PCFormatFromEntityParameters();
            DeviceSyncFilter deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

            businessResult = new BusinessResult();
            SyncSqlQueryService.CurrentSyncContext = syncContext;
            // The caller kind stays ToDevice for all three writes and is set back to Default just
            // before returning.
            ServiceContextPV.Current.CallerKind = ServiceCallerKind.ToDevice;
            pcFormatFromEntityParameters.DeviceSyncFilter = deviceSyncFilter;
            pcFormatFromEntityParameters.EntityKind = EntityKind.Supply;
            pcFormatFromEntityParameters.SyncDirection = SyncMobilityDirection.ToDevice;

            // Deletions carry only ids, so stub fertilizer and supply objects are built with the
            // same Id, one for each node.
            if (deletedFertilizerIds.Any())
            {
                foreach (Guid deletedFertilizerId in deletedFertilizerIds)
                {
                    deletedFertilizers.Add(new Common.Supply.Fertilizer.Fertilizer { Id = deletedFertilizerId });
                    suppliesTodelete.Add(new Common.Supply.Supply { Id = deletedFertilizerId });
                }

                // One parameters object is reused for all three calls. SyncStatus is set before
                // each call, and InsertPCFormatFromFertilizers overwrites PCFormatNode and
                // IsSyncStatusNeeded on it.
                pcFormatFromEntityParameters.SyncStatus = SyncStatus.ToDelete;
                // No connection is passed, so each write gets no shared connection from here.
                businessResult.Merge(InsertPCFormatFromFertilizers(pcFormatFromEntityParameters, deletedFertilizers, suppliesTodelete, null));
            }

            if (addedFertilizers.Any())
            {
                foreach (Common.Supply.Fertilizer.Fertilizer addedFertilizer in addedFertilizers)
                {
                    // A fertilizer is itself a Supply, so the same object is also written as the
                    // parent supply node.
                    suppliesToinsert.Add(addedFertilizer);
                }

                pcFormatFromEntityParameters.SyncStatus = SyncStatus.ToInsert;
                businessResult.Merge(InsertPCFormatFromFertilizers(pcFormatFromEntityParameters, addedFertilizers, suppliesToinsert, null));
            }

            if (updatedFertilizers.Any())
            {
                foreach (Common.Supply.Fertilizer.Fertilizer updatedFertilizer in updatedFertilizers)
                {
                    suppliesToupdate.Add(updatedFertilizer);
                }

                pcFormatFromEntityParameters.SyncStatus = SyncStatus.ToUpdate;
                businessResult.Merge(InsertPCFormatFromFertilizers(pcFormatFromEntityParameters, updatedFertilizers, suppliesToupdate, null));
            }

            // The counts are the sizes of the input lists. They do not depend on whether the
            // merged writes succeeded.
            updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
            updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedFertilizers.Count;
            updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedFertilizerIds.Count;
            updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedFertilizers.Count;

            ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

            return updateDataResult;
        }

        /// <summary>
        /// The merge fertilizer
        /// </summary>
        /// <param name="updatedFertilizersFromSmartphone">The list of updated fertilizers from smartphone</param>
        /// <returns>Business result</returns>
        private static BusinessResult MergeFertilizer(List<Common.Supply.Fertilizer.Fertilizer> updatedFertilizersFromSmartphone)
        {
            // A null or empty list returns a successful result without loading anything.
            BusinessResult businessResult = new BusinessResult();
            if (updatedFertilizersFromSmartphone.IsNullOrEmpty())
            {
                return businessResult;
            }

            // The current loading mode is saved and forced to All only for this load. It is
            // restored before the result is checked, so later sync queries see the original mode
            // even when the load fails.
            LoadingMode loadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.All;

            // Only the fertilizers whose ids came back from the device are loaded, with general
            // info only and without threshold limits.
            BusinessResult<FertilizerCollection> allFertilizersResult =
                    new FertilizerDalService().LoadFertilizers(new FertilizerFilter
                    {
                        LoadingLevel = LoadingLevel.OnlySelected,
                        FertilizerInfoLevels = FertilizerInfoLevels.General,
                        RespectThreshold = false,
                        Ids = new HashSet<Guid>(updatedFertilizersFromSmartphone.Select(item => item.Id))
                    });
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = loadingMode;
            businessResult.Merge(allFertilizersResult);
            if (!businessResult.IsSuccess)
            {
                // On a failed load, nothing is copied, so the updated fertilizers keep the values
                // the device sent.
                return businessResult;
            }

            foreach (Common.Supply.Fertilizer.Fertilizer updatedFertilizer in updatedFertilizersFromSmartphone)
            {
                // The lookup is a linear Find per fertilizer. An id with no stored match is left
                // exactly as the device sent it.
                Common.Supply.Fertilizer.Fertilizer referenceFertilizer = allFertilizersResult.Value.Find(item => item.Id == updatedFertilizer.Id);
                if (referenceFertilizer != null)
                {
                    // The device's recognition id is kept only when the stored one is empty;
                    // otherwise the stored id wins.
                    if (!referenceFertilizer.RecognitionId.IsNullOrEmpty())
                    {
                        updatedFertilizer.RecognitionId = referenceFertilizer.RecognitionId;
                    }

                    // The approval flag is always taken from the stored fertilizer, and any value
                    // from the device is discarded.
                    updatedFertilizer.Description.IsStandardizedOrApproved = referenceFertilizer.Description.IsStandardizedOrApproved;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Insert Fertilizers and Supplies on ToDSynchroPCFormat.
        /// </summary>
        /// <param name="pcFormatFromEntityParameters">The parameters to insert on ToDSynchroPCFormat table.</param>
        /// <param name="fertilizers">The fertilizers list.</param>
        /// <param name="supplies">The supplies list.</param>
        /// <param name="connect">The connection.</param>
        /// <returns>The business result.</returns>
        private static BusinessResult InsertPCFormatFromFertilizers(PCFormatFromEntityParameters pcFormatFromEntityParameters, List<Common.Supply.Fertilizer.Fertilizer> fertilizers, List<Common.Supply.Supply> supplies, Connect connect)
        {
            // The fertilizer node is written first without a sync status, then the supply node
            // with one. Both writes mutate the shared parameters object, so callers must set
            // SyncStatus again before each call.
            BusinessResult businessResult = new BusinessResult();
            var syncPCFormatService = new SyncPCFormatService();

            // An empty list skips its node entirely, so when both lists are empty the result stays
            // successful with nothing written.
            if (fertilizers.Any())
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.FertilizerSupply;
                pcFormatFromEntityParameters.IsSyncStatusNeeded = false;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, fertilizers, connect));
            }

            if (supplies.Any())
            {
                pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.Supply;
                pcFormatFromEntityParameters.IsSyncStatusNeeded = true;
                businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters, supplies, connect));
            }

            return businessResult;
        }
        #endregion
        #endregion Methods
    }
}
