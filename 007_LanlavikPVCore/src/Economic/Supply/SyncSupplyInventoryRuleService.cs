/*
 * Holds the sync-time checks for incoming supply inventory entries. Each check records sync
 * messages on a BusinessResult, and the farm checks also return the ids that callers use to reject
 * entries. GetSyncMessage builds each message from a resource string chosen by MessageId, filled
 * with the entry date and description. The farm checks compare each entry's farm against PV.Farm
 * and flag farms for which IsManaged is true. The linked-data checks compare harvest years,
 * supplies and units against their tables and apply a supply farm-group rule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;

using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Economic.Supply;

namespace Lanlavik.PV.Core.Economic.Supply
{
    public sealed class SyncSupplyInventoryRuleService : SyncRuleService<SupplyEntry, SyncSupplyEntryMessageParameters>
    {
        /// <summary>
        /// Resource keys looked up in GetSyncMessage; the deleted-farm key is also used by the
        /// managed-farm check, and the deleted-supply key by the farm-group check.
        /// </summary>
        private const string _deletedFarmMessage = "Core.Economic.Supply.Message.DeletedFarmSyncSupplyInventoryMessage";
        private const string _deletedHarvestYearMessage = "Core.Economic.Supply.Message.DeletedHarvestYearSyncSupplyInventoryMessage";
        private const string _deletedSupplyMessage = "Core.Economic.Supply.Message.DeletedSupplySyncSupplyInventoryMessage";
        private const string _deletedUnitMessage = "Core.Economic.Supply.Message.DeletedUnitSyncSupplyInventoryMessage";

        #region Sync Message

        /// <summary>
        /// Argument 0 is the entry date in the current culture's short date pattern and argument 1
        /// is the description. A null date gives a null argument, which string.Format renders as
        /// empty.
        /// </summary>
        protected override string GetSyncMessage(SupplyEntry entity, SyncSupplyEntryMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            var values = new List<object>();

            values.Add(entity.SupplyEntryDescription.EntryDate?.ToString("d", CultureInfo.CurrentCulture));
            values.Add(entity.SupplyEntryDescription.Description);

            return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), values.ToArray());
        }

        #endregion Sync Message

        public BusinessResult<List<Guid>> CheckDeletedFarms(SupplyEntryCollection entities)
        {
            var businessResult = new BusinessResult<List<Guid>>();
            
            // A null or empty collection returns at once, with no messages and no Value assigned
            // here.
            if (entities.IsNullOrEmpty())
            {
                return businessResult;
            }

            // Checks each entry's FarmId against the FarmId column of PV.Farm and records messages
            // on businessResult. The violated entity ids are then read back from that same result
            // by the FarmDeleted error kind.
            CheckExistingData(entities, (SupplyEntry item) => item.SupplyEntryDescription.FarmId, new SyncSupplyEntryMessageParameters { MessageId = _deletedFarmMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted }, "PV.Farm", "FarmId", businessResult);

            businessResult.Value = new CommonRule().GetViolatedEntityIds(businessResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted);

            return businessResult;
        }

        public BusinessResult<List<Guid>> CheckFarmKindConsistency(IEnumerable<SupplyEntry> supplyEntries)
        {
            var result = new BusinessResult<List<Guid>>();
            // Groups entries by farm so that one farm load covers them all and each flagged farm's
            // entries can be found together; for example, five entries on two farms give two keys.
            var supplyEntryGroupByFarmId = supplyEntries.GroupBy(item => item.SupplyEntryDescription.FarmId).ToDictionary(item => item.Key, item => item.ToList());
            // The shared loading mode is saved, switched to ViolatedRules for this farm load only,
            // and then restored.
            var loadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;

            SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.ViolatedRules;
            var farms = FarmDalService.LoadFarms(new FarmFilter
            {
                Ids = new HashSet<Guid>(supplyEntryGroupByFarmId.Keys),
                LoadingLevel = LoadingLevel.SummaryLoad,
                FarmInfoLevels = FarmInfoLevels.Generalities,
            }, result);
            SyncSqlQueryService.CurrentSyncContext.LoadingMode = loadingMode;

            // Value is assigned only when the load succeeded; on failure the caller gets no id
            // list from this check.
            if (result.IsSuccess)
            {
                result.Value = new List<Guid>();

                foreach (var farm in farms)
                {
                    // When IsManaged returns true for a farm, every entry on that farm gets the
                    // deleted-farm message and the farm id is added to the returned list.
                    if (farm.IsManaged() == true)
                    {
                        foreach (var delivery in supplyEntryGroupByFarmId[farm.Id])
                        {
                            AddBusinessSyncMessage(delivery, new SyncSupplyEntryMessageParameters { MessageId = _deletedFarmMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted }, null, result);
                        }

                        result.Value.Add(farm.Id);
                    }
                }
            }

            return result;
        }

        public BusinessResult CheckLinkedData(SupplyEntryCollection supplyEntries)
        {
            var result = new BusinessResult();

            // The harvest-year check returns its own result, which is merged here; the supply and
            // unit checks write straight into result.
            result.Merge(CheckExistingData(supplyEntries, (supplyEntry) => supplyEntry.SupplyEntryDescription.HarvestYearId, new SyncSupplyEntryMessageParameters { MessageId = _deletedHarvestYearMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.HarvestYear", "Id"));

            CheckSupplies(supplyEntries, result);
            CheckUnits(supplyEntries, result);

            return result;
        }

        private void CheckSupplies(SupplyEntryCollection supplyEntries, BusinessResult br)
        {
            CheckSuppliesExistence(supplyEntries, br);
            CheckSuppliesConsistency(supplyEntries, br);
        }
        private void CheckSuppliesExistence(SupplyEntryCollection supplyEntries, BusinessResult br)
        {
            // Collects every item's SupplyId without removing duplicates.
            var suppliesId = supplyEntries.SelectMany(item => item.ItemSupplyEntries.Select(x => x.SupplyId)).ToList();
            var unexistingSupplyIds = new CommonRuleService().GetUnexistingIds<Guid>(suppliesId, "PV.Supply", "Id"
                                         , null, br);

            // One message is added per item whose supply is missing, so an entry with two such
            // items gets two messages.
            if (br.IsSuccess && unexistingSupplyIds != null && unexistingSupplyIds.Any() == true)
            {
                foreach (var supplyEntry in supplyEntries)
                {
                    foreach (var item in supplyEntry.ItemSupplyEntries)
                    {
                        if (unexistingSupplyIds.Contains(item.SupplyId) == true)
                        {
                            AddBusinessSyncMessage(supplyEntry, new SyncSupplyEntryMessageParameters { MessageId = _deletedSupplyMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, br);
                        }
                    }
                }
            }
        }
        private void CheckSuppliesConsistency(SupplyEntryCollection supplyEntries, BusinessResult br)
        {
            // If the farm-group rule reports any violation, every entry in the collection receives
            // the deleted-supply message, not only the entries involved.
            var result = SupplyEntryRuleService.CheckSuppliesFarmGroupId(supplyEntries);

            if (result.Value?.Count > 0)
            {
                foreach (var supplyEntry in supplyEntries)
                {
                    AddBusinessSyncMessage(supplyEntry, new SyncSupplyEntryMessageParameters { MessageId = _deletedSupplyMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, br);
                }
            }
        }
        private void CheckUnits(SupplyEntryCollection supplyEntries, BusinessResult businessResult)
        {
            // Unit ids are de-duplicated before the lookup, which is limited to
            // DataKinds.AllActiveValuesLists.
            var unitsId = supplyEntries.SelectMany(item => item.ItemSupplyEntries.Select(x => x.UnitId)).Distinct().ToList();
            var unexistingUnitIds = new CommonRuleService().GetUnexistingIds<Guid>(unitsId, "PV.Unit", "Id"
                                         , DataKinds.AllActiveValuesLists, null, businessResult);

            // Uses the same per-item tagging as the supply check, with the deleted-unit message
            // instead.
            if (businessResult.IsSuccess && unexistingUnitIds != null && unexistingUnitIds.Any() == true)
            {
                foreach (var supplyEntry in supplyEntries)
                {
                    foreach (var item in supplyEntry.ItemSupplyEntries)
                    {
                        if (unexistingUnitIds.Contains(item.UnitId) == true)
                        {
                            AddBusinessSyncMessage(supplyEntry, new SyncSupplyEntryMessageParameters { MessageId = _deletedUnitMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, businessResult);
                        }
                    }
                }
            }
        }
    }
}
