/*
 * Works out which supplies are affected when supply entries are added, deleted or updated, and
 * passes them to a price invalidater and a stock invalidater that share one connection and one
 * business result. Each entry's harvest year, farm, entry date and kind are captured in an
 * information object, and on update a second object holds the old entry's values. If any of these
 * differ, the supplies of the old entry are invalidated under the old values and those of the new
 * entry under the new values. Otherwise only items whose supply, quantity or unit changed are
 * collected. Both information objects are recreated before each entry.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Core.Economic.Invalidater;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Supply.Invalidater
{
    /// <summary>
    /// Holds one side, current or old, of an entry's invalidation context: the supplies to
    /// invalidate and the harvest year, farm, entry date and kind they are invalidated under.
    /// </summary>
    internal class SupplyEntryInvalidationInformations
    {
        public SupplyEntryInvalidationInformations()
        {
            SupplyIdsToInvalidate = new HashSet<Guid>();
        }

        /// <summary>
        /// A set, so a supply referenced by several items or changes is invalidated once.
        /// </summary>
        public HashSet<Guid> SupplyIdsToInvalidate;

        public Guid HarvestYearId;
        public Guid FarmId;
        public DateTime? EntryDate;
        public SupplyEntryKind SupplyEntryKind;
    }

    public class SupplyEntryInvalidater
    {
        private readonly BusinessResult _businessResult;
        private readonly Connect _connect;

        private readonly SupplyEntrySupplyPriceInvalidater _priceInvalidater;
        private readonly SupplyEntryStockInvalidater _stockInvalidater;

        /// <summary>
        /// Replaced for every entry by EraseSupplyEntryInformations and passed to both
        /// sub-invalidaters as arguments.
        /// </summary>
        private SupplyEntryInvalidationInformations _infos;
        private SupplyEntryInvalidationInformations _oldInfos;

        public SupplyEntryInvalidater(BusinessResult br, Connect connection)
        {
            _businessResult = br;
            _connect = connection;
            _priceInvalidater = new SupplyEntrySupplyPriceInvalidater(_businessResult, connection);
            _stockInvalidater = new SupplyEntryStockInvalidater(_businessResult, connection);

            _infos = new SupplyEntryInvalidationInformations();
            _oldInfos = new SupplyEntryInvalidationInformations();
        }

        /// <summary>
        /// Each added entry is handled on its own; entries whose item list is null are skipped.
        /// </summary>
        public void AddExecute(SupplyEntryCollection supplyEntries)
        {
            if (supplyEntries.IsNullOrEmpty())
            {
                return;
            }

            foreach (SupplyEntry supplyEntry in supplyEntries)
            {
                if (supplyEntry.ItemSupplyEntries != null)
                {
                    AddOrDeleteExecute(supplyEntry);
                }
            }
        }

        /// <summary>
        /// Entries are reloaded by id, so only ids that still load are invalidated.
        /// </summary>
        public void DeleteExecute(List<Guid> supplyEntryIds)
        {
            if (supplyEntryIds.IsNullOrEmpty())
            {
                return;
            }

            SupplyEntryCollection supplyEntries = LoadSupplyEntries(supplyEntryIds, _connect, _businessResult);
            // A failed load has already been merged into the shared result, so processing just
            // stops.
            if (!_businessResult.IsSuccess || supplyEntries.IsNullOrEmpty())
            {
                return;
            }

            foreach (SupplyEntry supplyEntry in supplyEntries)
            {
                if (supplyEntry.ItemSupplyEntries != null)
                {
                    AddOrDeleteExecute(supplyEntry);
                }
            }
        }

        public void UpdateExecute(SupplyEntryCollection currentSupplyEntries, SupplyEntryCollection oldSupplyEntries)
        {
            foreach (SupplyEntry supplyEntry in currentSupplyEntries)
            {
                EraseSupplyEntryInformations();
                // Matches each entry to its old version by Id; with no match, no supply ids are
                // collected, so neither invalidater acts on it.
                var oldSupplyEntry = oldSupplyEntries.FirstOrDefault(item => item.Id.IsEqual(supplyEntry.Id));

                InitializeInfos(supplyEntry, _infos);
                InitializeInfos(oldSupplyEntry, _oldInfos);

                if (oldSupplyEntry?.ItemSupplyEntries != null)
                {
                    // Only the year of the entry date is compared, so moving an entry from
                    // December to the following January takes this branch, while a move within one
                    // year does not.
                    if (!_infos.EntryDate.IsEqualTo(_oldInfos.EntryDate, DateComparisonType.Year)
                     || !_infos.FarmId.IsEqual(_oldInfos.FarmId)
                     || !_infos.SupplyEntryKind.Equals(_oldInfos.SupplyEntryKind)
                     || !_infos.HarvestYearId.IsEqual(_oldInfos.HarvestYearId))
                    {
                        _oldInfos.SupplyIdsToInvalidate.UnionWith(oldSupplyEntry.ItemSupplyEntries.Select(oldSupply => oldSupply.SupplyId));

                        if (supplyEntry.ItemSupplyEntries != null)
                        {
                            _infos.SupplyIdsToInvalidate.UnionWith(supplyEntry.ItemSupplyEntries.Select(supply => supply.SupplyId));
                        }
                        else
                        {
                            // With no current items, the old supplies are also invalidated under
                            // the new context.
                            _infos.SupplyIdsToInvalidate.UnionWith(_oldInfos.SupplyIdsToInvalidate);
                        }
                    }
                    else
                    {
                        // The context is unchanged, so only item-level differences are collected,
                        // all of them into the current infos.
                        TestChange(supplyEntry, oldSupplyEntry);
                    }
                }

                // Price runs before stock because TestPriceChanged can add supplies to _infos,
                // which the stock invalidater then also covers.
                _priceInvalidater.UpdateExecute(oldSupplyEntry, supplyEntry, _infos, _oldInfos);
                _stockInvalidater.UpdateExecute(_infos, _oldInfos);
            }
        }

        private void TestChange(SupplyEntry updateEntry, SupplyEntry oldEntry)
        {
            if (updateEntry.ItemSupplyEntries == null || oldEntry.ItemSupplyEntries == null)
            {
                return;
            }

            SupplyEntryRule.DeleteDuplicateValues(updateEntry.ItemSupplyEntries, oldEntry.ItemSupplyEntries);
            // ToDictionary throws if two current items share an Id.
            var updateDico = updateEntry.ItemSupplyEntries.ToDictionary(item => item.Id);
            foreach (ItemSupplyEntry oldItem in oldEntry.ItemSupplyEntries)
            {
                updateDico.TryGetValue(oldItem.Id, out ItemSupplyEntry upd);

                if (upd == null)
                {
                    // The item was removed, so its old supply is invalidated.
                    _infos.SupplyIdsToInvalidate.Add(oldItem.SupplyId);
                }
                else if (upd.SupplyId != oldItem.SupplyId)
                {
                    // The item moved to another supply, so both the old and the new supply are
                    // invalidated.
                    _infos.SupplyIdsToInvalidate.Add(oldItem.SupplyId);
                    _infos.SupplyIdsToInvalidate.Add(upd.SupplyId);
                }
                else if (Math.Round(upd.Quantity, 7) != oldItem.Quantity)
                {
                    _infos.SupplyIdsToInvalidate.Add(upd.SupplyId);
                }
                else if (upd.UnitId != oldItem.UnitId)
                {
                    _infos.SupplyIdsToInvalidate.Add(upd.SupplyId);
                }
            }

            var oldDico = oldEntry.ItemSupplyEntries.ToDictionary(item => item.Id);
            // A second pass picks up items that did not exist in the old version.
            foreach (ItemSupplyEntry upd in updateEntry.ItemSupplyEntries)
            {
                oldDico.TryGetValue(upd.Id, out ItemSupplyEntry old);

                if (old == null)
                {
                    _infos.SupplyIdsToInvalidate.Add(upd.SupplyId);
                }
            }
        }

        private void AddOrDeleteExecute(SupplyEntry supplyEntry)
        {
            EraseSupplyEntryInformations();
            InitializeInfos(supplyEntry, _infos);

            // Entries without an entry date are skipped entirely, with neither price nor stock
            // invalidated.
            if (_infos.EntryDate.HasValue)
            {
                _infos.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(supplyEntry));

                _priceInvalidater.AddOrDeleteExecute(supplyEntry, _infos);
                _stockInvalidater.Execute(_infos);
            }
        }

        private static void InitializeInfos(SupplyEntry supplyEntry, SupplyEntryInvalidationInformations infos)
        {
            // With a null entry or description, infos keeps its default values and an empty id
            // set.
            if (supplyEntry == null || supplyEntry.SupplyEntryDescription == null || infos == null)
            {
                return;
            }

            infos.HarvestYearId = InvalidaterHelper.GetHarvestYearId(supplyEntry);
            infos.FarmId = InvalidaterHelper.GetFarmId(supplyEntry);
            infos.EntryDate = InvalidaterHelper.GetEntryDate(supplyEntry);
            infos.SupplyEntryKind = (SupplyEntryKind)supplyEntry.SupplyEntryDescription.SupplyEntryKind;
        }

        private static SupplyEntryCollection LoadSupplyEntries(List<Guid> supplyEntryIds, Connect connect, BusinessResult businessResult)
        {
            if (supplyEntryIds.IsNullOrEmpty())
            {
                return new SupplyEntryCollection();
            }

            // Requests every info level for both the entry and its kind.
            SupplyEntryFilter filter = new SupplyEntryFilter
            {
                LoadingLevel = LoadingLevel.AllInfos,
                IdsToLoad = supplyEntryIds,
                SupplyEntryInfoLevel = SupplyEntryInfoLevel.AllInformations,
                SupplyEntryKindInfoLevel = SupplyEntryKindInfoLevel.AllInformations,
            };

            BusinessResult<SupplyEntryCollection> br = new BusinessResult<SupplyEntryCollection>();
            SupplyEntryDalService.Load(filter, connect, br);

            // Load errors are merged into the given result, and br.Value is returned whatever the
            // outcome.
            businessResult.Merge(br);

            return br.Value;
        }

        /// <summary>
        /// New instances are created instead of clearing the old ones, so objects the price
        /// invalidater still holds in its fields are left untouched.
        /// </summary>
        private void EraseSupplyEntryInformations()
        {
            _infos = new SupplyEntryInvalidationInformations();
            _oldInfos = new SupplyEntryInvalidationInformations();
        }
    }
}
