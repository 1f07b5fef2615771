/*
 * Caches islet lookup records for a client in two dictionaries: one keyed by islet id, and one
 * keyed by harvest year and farm that holds the full islet list of that farm for that year.
 * Queries fill whichever farm/year entries are missing through the injected loader, then filter
 * and sort copies of the cached lists. Single-islet loads, explicit additions and surface updates
 * write into the same dictionaries. An islet data-change notification, or a call to Clear, empties
 * both. Codes are matched and sorted either by ANCode or by the numeric Code, a mode fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    /// Data provider that caches the lookup islets.
    /// </summary>
    public class LookupIsletDataProvider : BusinessDataProviderBase, ILookupIsletDataProvider
    {
        public static readonly ObjectDescription<LookupIsletDataProvider> Description = new ObjectDescription<LookupIsletDataProvider>(ObjectScope.Instance);

        /// <summary>
        /// Islets by id; every loaded or added islet lands here, so lookups by id never need the
        /// farm/year entries.
        /// </summary>
        private readonly Dictionary<Guid, Common.Parcels.Islet.LookupIslet> _itemsCache;
        /// <summary>
        /// Complete islet lists per harvest year and farm, compared through
        /// HarvestYearIdFarmIdComparer; an entry's presence means that farm/year is treated as
        /// already loaded.
        /// </summary>
        private readonly Dictionary<HarvestYearIdFarmId, List<Common.Parcels.Islet.LookupIslet>> _queriesCache;

        /// <summary>
        /// Loader called on cache misses; the parameterless constructor binds it to the
        /// load-parcels service.
        /// </summary>
        readonly Func<Common.Parcels.Islet.LookupIsletFilter, BusinessResult<List<Common.Parcels.Islet.LookupIslet>>> _load;
        readonly bool _useAnCode;

        /// <summary>
        /// Evaluated once by the parameterless constructor, so the ANCode mode cannot change for
        /// the lifetime of an instance.
        /// </summary>
        private static bool IsUk()
        {
            // Any right on "239" switches the whole provider to ANCode mode.
            return FunctionManager.Instance.GetFunction("239").RightType != RightType.None;
        }

        private static BusinessResult<List<Common.Parcels.Islet.LookupIslet>> DefaultLoadIslet(Common.Parcels.Islet.LookupIsletFilter filter)
        {
            return ServiceProviderHelper<ILoadParcelsService>.Instance.LoadIslets(filter);
        }

        public LookupIsletDataProvider() : this(IsUk(), DefaultLoadIslet) { }

        /// <summary>
        /// Lets callers supply the code mode and loader directly; either way the instance
        /// subscribes to the islet data notifier so any islet change drops the whole cache.
        /// </summary>
        public LookupIsletDataProvider(bool useAnCode, Func<Common.Parcels.Islet.LookupIsletFilter, BusinessResult<List<Common.Parcels.Islet.LookupIslet>>> load)
        {
            this._useAnCode = useAnCode;
            this._load = load;
            this._itemsCache = new Dictionary<Guid, Common.Parcels.Islet.LookupIslet>();
            this._queriesCache = new Dictionary<HarvestYearIdFarmId, List<Common.Parcels.Islet.LookupIslet>>(new HarvestYearIdFarmIdComparer());

            UINotifier<IsletDataChangedNotifierEventArgs> notifier = InstanceFor<UINotifier<IsletDataChangedNotifierEventArgs>>(ParcelsDataChangedNotifierDescriptions.IsletDataNotifierChangedDescription);
            notifier.Notified += LookupIsletDataProvider_Notified;
        }

        private void LookupIsletDataProvider_Notified(object sender, IsletDataChangedNotifierEventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Clears the access to the registered entities.
        /// </summary>
        public void Clear()
        {
            this._itemsCache.Clear();
            this._queriesCache.Clear();
        }

        /// <summary>
        /// Removes the islet and also the whole farm/year list it belongs to, so the next query for
        /// that farm reloads it from the loader; returns the removed islet, or null when it was not
        /// cached.
        /// </summary>
        public Lanlavik.PV.Common.Parcels.Islet.LookupIslet Invalidate(Guid isletId)
        {
            Common.Parcels.Islet.LookupIslet islet;
            if (this._itemsCache.TryGetValue(isletId, out islet))
            {
                this._itemsCache.Remove(isletId);
                this._queriesCache.Remove(new HarvestYearIdFarmId(islet.HarvestYearId, islet.FarmId));
            }
            return islet;
        }

        #region ILookupIsletDataProvider implementation

        /// <summary>
        /// Gets every available terms. The terms that are not yet loaded will not be retrieved.
        /// </summary>
        /// <returns>Every known terms.</returns>
        public IEnumerable<Common.Parcels.Islet.LookupIslet> GetEntities()
        {
            return this._itemsCache.Values;
        }

        /// <summary>
        /// Gets the terms from a queried.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The terms result.
        /// <pre>
        /// The Value contains all queried terms that are available in cache (can be empty).
        /// The Result may contain errors or warnings.
        /// </pre>
        /// </returns>
        public BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> GetEntities(LookupIsletQuery query)
        {
            // Messages from the load and from filtering are merged here; Value is set last, after
            // sorting.
            BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> result = new BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>>();

            // Clone the query to modify it in cache logic
            Common.Parcels.Islet.LookupIsletFilter cachedQuery = ConvertToCachedQuery(query);

            Guid harvestYearId = cachedQuery.HarvestYearId;
            // Only farms with no farm/year entry are loaded. A farm whose load returns no islets
            // gets no entry, so it is asked for again on each call.
            List<Guid> unresolvedFarmIds = cachedQuery.FarmIds.Where(farmId => !this._queriesCache.ContainsKey(new HarvestYearIdFarmId(harvestYearId, farmId))).ToList();

            if (unresolvedFarmIds.Count > 0)
            {
                // Load the Farms from unresolvedFarmIds before processing the result.
                BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> loadResult = LoadEntities(new Common.Parcels.Islet.LookupIsletFilter { HarvestYearId = harvestYearId, FarmIds = unresolvedFarmIds });

                result.Merge(loadResult);

                // Cache all results
                foreach (Common.Parcels.Islet.LookupIslet islet in loadResult.Value)
                {
                    this._itemsCache[islet.Id] = islet;
                }

                // Loaded islets are grouped by FarmId only, all under the queried harvest year, to
                // build one farm/year entry per farm.
                foreach (IGrouping<Guid, Common.Parcels.Islet.LookupIslet> group in loadResult.Value.GroupBy(item => item.FarmId))
                {
                    this._queriesCache.Add(new HarvestYearIdFarmId(harvestYearId, group.Key), group.ToList());
                }
            }

            // Copies the cached lists into a new list, so the deferred filters below never
            // enumerate the cached lists themselves.
            List<Common.Parcels.Islet.LookupIslet> queryItems = new List<Common.Parcels.Islet.LookupIslet>();
            foreach (Guid farmId in cachedQuery.FarmIds)
            {
                HarvestYearIdFarmId key = new HarvestYearIdFarmId(harvestYearId, farmId);
                List<Common.Parcels.Islet.LookupIslet> queryItemForKey;
                if (this._queriesCache.TryGetValue(key, out queryItemForKey))
                {
                    queryItems.AddRange(queryItemForKey);
                }
            }
            
            // Now we have every requested farm in cache, it remains to filter and convert this cache to a public result
            BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> publicResult = ConvertToPublicResult(query, queryItems);

            result.Merge(publicResult);

            if (this._useAnCode)
                result.Value = publicResult.Value.OrderBy(item => item.ANCode);
            else
            {
                // Islets without a Code sort as 0, before any positive code.
                result.Value = publicResult.Value.OrderBy(item => item.Code.GetValueOrDefault());
            }

            return result;
        }

        /// <summary>
        /// Same as the query overload, returning the sequence and handing back the messages through
        /// br.
        /// </summary>
        public IEnumerable<Common.Parcels.Islet.LookupIslet> GetEntities(LookupIsletQuery query, out BusinessResult br)
        {
            BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> result = GetEntities(query);
            br = result;
            return result.Value;
        }

        /// <summary>
        /// Gets the loaded entity for a given key (Don't go to the database if the entity is not in cache).
        /// </summary>
        /// <param name="key">The identifier of the entity to get.</param>
        /// <returns>The entity if the identifier was found among already loaded term entities; otherwise, null.</returns>
        public Common.Parcels.Islet.LookupIslet KeyToEntity(Guid key)
        {
            Common.Parcels.Islet.LookupIslet result;
            this._itemsCache.TryGetValue(key, out result);
            return result;
        }

        /// <summary>
        /// Returns the cached islet if present; otherwise loads it together with all islets of the
        /// same farms and caches the whole batch.
        /// </summary>
        public BusinessResult<Common.Parcels.Islet.LookupIslet> GetEntity(Guid isletId)
        {
            BusinessResult<Common.Parcels.Islet.LookupIslet> result = new BusinessResult<Common.Parcels.Islet.LookupIslet>();

            Common.Parcels.Islet.LookupIslet value;
            if (this._itemsCache.TryGetValue(isletId, out value))
            {
                result.Value = value;
                return result;
            }

            // ExtendToAllIsletsSameFarms asks the loader for the islet's sibling islets too, so
            // the farm/year entry built below can hold a full farm list.
            BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> loadResult = LoadEntities(new Common.Parcels.Islet.LookupIsletFilter { IdsToLoad = new HashSet<Guid>(isletId.Yield()), ExtendToAllIsletsSameFarms = true });

            result.Merge(loadResult);

            // Cache all results
            if (loadResult.Value.Any())
            {
                foreach (Common.Parcels.Islet.LookupIslet islet in loadResult.Value)
                {
                    this._itemsCache[islet.Id] = islet;
                }

                // Il peut y avoir plusieurs îlots pour une seul clé donc on met en cache avec la première donnée
                List<Common.Parcels.Islet.LookupIslet> vals = loadResult.Value.ToList();
                // The whole batch is stored under the key of its first islet and replaces any list
                // already there. If the batch covers several farms or years, all of it sits under
                // that one key.
                HarvestYearIdFarmId key = new HarvestYearIdFarmId(vals[0].HarvestYearId, vals[0].FarmId);
                this._queriesCache[key] = vals;

            }

           // Check if islet was returned
            this._itemsCache.TryGetValue(isletId, out value);

            // Value stays null when the loader did not return the requested islet, even if it
            // returned others.
            result.Value = value;
            return result;
        }

        /// <summary>
        /// Every islet is stored by id, and each farm/year group replaces the cached list for its
        /// key rather than extending it.
        /// </summary>
        public void AddToCache(IList<Common.Parcels.Islet.LookupIslet> islets)
        {
            foreach (Common.Parcels.Islet.LookupIslet islet in islets)
            {
                this._itemsCache[islet.Id] = islet;
            }

            foreach (IGrouping<HarvestYearIdFarmId, Common.Parcels.Islet.LookupIslet> group in islets.GroupBy(item => new HarvestYearIdFarmId(item.HarvestYearId, item.FarmId), new HarvestYearIdFarmIdComparer()))
            {
                this._queriesCache[group.Key] = group.ToList();
            }
        }

        /// <summary>
        /// Appends to an existing farm/year list but creates none, so a farm not yet queried still
        /// loads from the loader later. Dictionary.Add throws if the id is already cached.
        /// </summary>
        public void Add(Common.Parcels.Islet.LookupIslet islet)
        {
            List<Common.Parcels.Islet.LookupIslet> lookupIslets;
            HarvestYearIdFarmId key = new HarvestYearIdFarmId(islet.HarvestYearId, islet.FarmId);

            if (this._queriesCache.TryGetValue(key, out lookupIslets))
            {
                lookupIslets.Add(islet);
            }
            this._itemsCache.Add(islet.Id, islet);
        }

        /// <summary>
        /// Adds addsurface, given in fieldUnit, to the cached islet's surface in isletUnit by
        /// passing both through the units' conversion factors. Example: surface 2 with isletUnit
        /// conversion 10000, adding 5000 with fieldUnit conversion 1, gives (2*10000 +
        /// 5000*1)/10000 = 2.5. Nothing changes when the islet is not cached or the islet unit's
        /// conversion is not positive, and a null surface stays null.
        /// </summary>
        public void UpdateIsletSurface(Guid isletId, decimal addsurface, LookupUnit fieldUnit, LookupUnit isletUnit)
        {
            Common.Parcels.Islet.LookupIslet islet;
            decimal? isletSurface;
            if (this._itemsCache.TryGetValue(isletId, out islet))
            {
                isletSurface = islet.SurfaceValue;
                if (isletUnit.Conversion > 0)
                {
                    // The islet object is modified in place, so farm/year lists holding the same
                    // instance see the new surface.
                    islet.SurfaceValue = ((isletSurface * isletUnit.Conversion) + (addsurface * fieldUnit.Conversion)) / isletUnit.Conversion;
                }
            }
        }

        /// <summary>
        /// Looks in the farm/year list when it is cached, otherwise scans every cached islet, and
        /// returns null on no match; it never calls the loader.
        /// </summary>
        public Common.Parcels.Islet.LookupIslet TryGetCachedIslet(int isletCode, Guid farmId, Guid harvestYearId)
        {
            List<Common.Parcels.Islet.LookupIslet> lookupIslets;
            this._queriesCache.TryGetValue(new HarvestYearIdFarmId(harvestYearId, farmId), out lookupIslets);

            var itemsCache = lookupIslets ?? GetEntities();

            // In ANCode mode the integer is turned into text with the current culture and compared
            // with ANCode exactly.
            if (this._useAnCode)
                return itemsCache.FirstOrDefault(islet => islet.ANCode == isletCode.ToString(System.Globalization.CultureInfo.CurrentCulture) &&
                                                            islet.FarmId == farmId &&
                                                            islet.HarvestYearId == harvestYearId);
            
            return itemsCache.FirstOrDefault(islet => islet.Code == isletCode &&
                                                islet.FarmId == farmId &&
                                                islet.HarvestYearId == harvestYearId);
        }

        /// <summary>
        /// Counterpart of TryGetCachedIslet taking the code as text; it searches the same way and
        /// never calls the loader.
        /// </summary>
        public Common.Parcels.Islet.LookupIslet TryGetCachedANCodeIslet(string isletCode, Guid farmId, Guid harvestYearId)
        {
            List<Common.Parcels.Islet.LookupIslet> lookupIslets;
            this._queriesCache.TryGetValue(new HarvestYearIdFarmId(harvestYearId, farmId), out lookupIslets);

            var itemsCache = lookupIslets ?? GetEntities();

            if (this._useAnCode)
                return itemsCache.FirstOrDefault(islet => islet.ANCode == isletCode &&
                                                            islet.FarmId == farmId &&
                                                            islet.HarvestYearId == harvestYearId);

            // Outside ANCode mode the text is parsed with Convert.ToInt32 once per candidate
            // islet, so a non-numeric code throws FormatException when at least one candidate
            // exists.
            return itemsCache.FirstOrDefault(islet => islet.Code == Convert.ToInt32(isletCode, System.Globalization.CultureInfo.CurrentCulture) &&
                                                islet.FarmId == farmId &&
                                                islet.HarvestYearId == harvestYearId);
        }

        #endregion ILookupIsletDataProvider implementation

        #region Privates

        /// <summary>
        /// Keeps only the farms and harvest year, so the cache always stores complete farm lists
        /// and the query's narrowing options are applied afterwards by ConvertToPublicResult.
        /// </summary>
        private static Common.Parcels.Islet.LookupIsletFilter ConvertToCachedQuery(LookupIsletQuery publicQuery)
        {
            return new Common.Parcels.Islet.LookupIsletFilter
            {
                FarmIds = publicQuery.FarmIds,
                HarvestYearId = publicQuery.HarvestYearId
            };
        }

        /// <summary>
        /// Chains deferred Where filters over the copied list; each option set in the query narrows
        /// the result further, and none of them touches the cache.
        /// </summary>
        private BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> ConvertToPublicResult(LookupIsletQuery publicQuery, IEnumerable<Common.Parcels.Islet.LookupIslet> cachedResult)
        {
            BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> publicResult = new BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>>();
            publicResult.Value = cachedResult;

            if (publicQuery.OnlyWithGeometry)
            {
                // A missing MapObjectId counts as Guid.Empty, so islets without one are excluded.
                publicResult.Value = publicResult.Value.Where(item => item.MapObjectId.GetValueOrDefault() != Guid.Empty);
            }

            if (publicQuery.UsedPlotOnly)
            {
                publicResult.Value = publicResult.Value.Where(item => item.PlotCount != 0);
            }

            if (publicQuery.UsedSIEOnly)
            {
                publicResult.Value = publicResult.Value.Where(item => item.SieCount != 0);
            }

            if (publicQuery.IdsToLoad != null)
            {
                publicResult.Value = publicResult.Value.Where(item => publicQuery.IdsToLoad.Contains(item.Id));
            }

            if (publicQuery.FilterValue != null)
            {
                // Prefix match that ignores case and diacritics: a FilterValue of "1" keeps codes
                // 1, 12 and 105 but not 21.
                StringWithoutDiacriticsSearch search = new StringWithoutDiacriticsSearch();
                search.Search = publicQuery.FilterValue;
                search.IgnoreCase = true;
                if (_useAnCode)
                {
                    publicResult.Value = publicResult.Value.Where(item => search.StartsWithSearch(item.ANCode));

                }
                else
                {
                    // A missing Code is searched as "0", written with the invariant culture.
                    publicResult.Value = publicResult.Value.Where(item => search.StartsWithSearch(item.Code.GetValueOrDefault().ToString(System.Globalization.CultureInfo.InvariantCulture)));

                }
                   
            }

            return publicResult;
        }

        /// <summary>
        /// Calls the loader and converts its List result into an enumerable result, carrying over
        /// its messages.
        /// </summary>
        private BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> LoadEntities(Common.Parcels.Islet.LookupIsletFilter query)
        {
            BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>> result = new BusinessResult<IEnumerable<Common.Parcels.Islet.LookupIslet>>();

            BusinessResult<List<Common.Parcels.Islet.LookupIslet>> serviceResult = this._load(query);
            result.Merge(serviceResult);
            result.Value = serviceResult.Value;

            return result;
        }

        #endregion Privates
    }
}
