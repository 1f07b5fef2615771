/*
 * Keeps an in-memory dictionary of every sheet data source, keyed by Id, and answers filtered and
 * sorted queries from it. The first query fills the dictionary through a load delegate, by default
 * a call to the map service for the solution's managed country; later queries reuse it until a
 * sheet data source change notification clears it. GetEntities picks between an Id lookup and the
 * full list, then applies the filter fields and sorts by name; GetEntity and GetEntityBr are
 * single-Id shortcuts over it. The static helpers build the filter that matches a given sheet
 * business kind.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    using SheetBusinessKind = Lanlavik.PV.Common.Map.Config.Sheet.SheetBusinessKind;
    /// <summary>
    /// Loads and caches a complete sheet data source dictionary.
    /// Only one instance should be created for the entire application.
    /// </summary>
    public class LookupSheetDataSourceDataProvider : BusinessDataProviderBase
    {
        /// <summary>
        /// Registered with singleton scope, so callers obtaining it through InstanceFor with this
        /// description share one cache.
        /// </summary>
        public static readonly ObjectDescription<LookupSheetDataSourceDataProvider> Description = new ObjectDescription<LookupSheetDataSourceDataProvider>(ObjectScope.Singleton);

        /// <summary>
        /// Called only when the cache is empty; the parameterless constructor supplies
        /// DefaultLoadData.
        /// </summary>
        private readonly Func<BusinessResult<List<LookupSheetDataSource>>> _load;
        /// <summary>
        /// Null means not yet loaded or invalidated; otherwise maps each Id to its data source.
        /// </summary>
        Dictionary<Guid, LookupSheetDataSource> _itemsCache;

        public static LookupSheetDataSourceFilter GetFilterFor(SheetBusinessKind sbk)
        {
            // Chargement des données
            var filter = new LookupSheetDataSourceFilter();

            InitFilterFor(filter, sbk);

            return filter;
        }

        public static void InitFilterFor(LookupSheetDataSourceFilter filter, SheetBusinessKind sbk)
        {
            // Chargement des données
            filter.LoadingLevel = LoadingLevel.Minimal;

            // Kind and format start at None, which ConvertToPublicResult treats as no restriction,
            // and the business kind filter copies the sheet's. Example: a WMS sheet of type
            // RasterWMS keeps kind WMS and adds DataSourceKind.Free; a WMS sheet of type VectorWMS
            // instead requires format WMS and drops the kind filter, so WMS-format sources of any
            // business kind match; non-WMS sheets filter by business kind only.
            filter.DataSourceKind = DataSourceKind.None;
            filter.DataSourceFormat = DataSourceFormat.None;
            filter.SheetBusinessKindKind = sbk.SheetBusinessKindKind;

            if (sbk.SheetBusinessKindKind == SheetBusinessKindKind.WMS) // WMS
            {
                if (sbk.SheetBusinessKindType == SheetBusinessKindType.RasterWMS) // WMS
                {
                    filter.DataSourceKind = DataSourceKind.Free;
                }
                if (sbk.SheetBusinessKindType == SheetBusinessKindType.VectorWMS) // WMS
                {
                    filter.DataSourceFormat = DataSourceFormat.WMS;
                    filter.SheetBusinessKindKind = SheetBusinessKindKind.None;
                }
            }

        }


        public LookupSheetDataSourceDataProvider()
            : this(DefaultLoadData)
        { }
        public LookupSheetDataSourceDataProvider(Func<BusinessResult<List<LookupSheetDataSource>>> load)
        {
            _load = load;

            // Subscribing here means any sheet data source change notification empties the cache
            // and the next query reloads; the handler ignores the event details.
            InstanceFor<UINotifier<SheetDataSourceNotifierEventArgs>>(MapDataChangedNotifierDescriptions.SheetDataSourceNotifierDescription).Notified += new EventHandler<SheetDataSourceNotifierEventArgs>(SheetDataSourceNotifier_Notified);
        }

        //----------------------------------------------------------------------
        void SheetDataSourceNotifier_Notified(object sender, SheetDataSourceNotifierEventArgs e)
        {
            Clear();
        }

        public void Clear()
        {
            _itemsCache = null;
        }

        public LookupSheetDataSource GetEntity(Guid id)
        {
            return GetEntityBr(id).Value;
        }
        public BusinessResult<LookupSheetDataSource> GetEntityBr(Guid id)
        {
            var query = new LookupSheetDataSourceFilter();
            // A one-Id filter sends GetEntities down the cached Id path with no other restriction.
            query.IdsToLoad = new HashSet<Guid>(id.Yield());
            var result = GetEntities(query);
            var retVal = new BusinessResult<LookupSheetDataSource>();
            retVal.Merge(result);
            // An Id that is empty or not cached leaves Value unassigned, while any load violations
            // are still merged in.
            if (result.Value.IsNotNullOrEmpty())
                retVal.Value = result.Value[0];
            return retVal;
        }

        public IEnumerable<LookupSheetDataSource> GetEntities(LookupSheetDataSourceFilter query, out BusinessResult br)
        {
            var result = GetEntities(query);
            br = result;
            return result.Value;
        }
        public BusinessResult<List<LookupSheetDataSource>> GetEntities(LookupSheetDataSourceFilter query)
        {
            BusinessResult<List<LookupSheetDataSource>> result;
            // A non-null IdsToLoad, even an empty set, takes the Id path; an empty set then yields
            // an empty list, not the full one.
            if (query.IdsToLoad != null)
                result = LoadWithIds(query.IdsToLoad);
            else
                result = LoadEntities();

            // Filtering and sorting are skipped when the load produced no list, so the failed
            // result reaches the caller as is.
            if (result.Value != null)
            {
                result.Value = ConvertToPublicResult(query, result.Value);
                Sort(result.Value);
            }

            return result;
        }

        private static List<LookupSheetDataSource> ConvertToPublicResult(LookupSheetDataSourceFilter publicQuery, IEnumerable<LookupSheetDataSource> cachedResult)
        {
            IEnumerable<LookupSheetDataSource> retVal = cachedResult;

            // Each set field adds one more Where, so all conditions must hold together; null or
            // None fields impose nothing.
            if (publicQuery.IdsToLoad.IsNotNullOrEmpty())
            {
                retVal = retVal.Where(item => publicQuery.IdsToLoad.Contains(item.Id));
            }

            if (publicQuery.FilterValue != null)
            {
                // Matching ignores case and diacritics and looks for the search text anywhere in
                // the name.
                var search = new StringWithoutDiacriticsSearch();
                search.Search = publicQuery.FilterValue;
                search.IgnoreCase = true;
                retVal = retVal.Where(item => search.ContainsSearch(item.Name));
            }

            if (publicQuery.SheetBusinessKindKind != SheetBusinessKindKind.None)
            {
                // An item matches when its list of business kinds contains the requested one.
                retVal = retVal.Where(item => item.SheetBusinessKindKinds.Contains(publicQuery.SheetBusinessKindKind));
            }

            if (publicQuery.DataSourceFormat != DataSourceFormat.None)
            {
                retVal = retVal.Where(item => item.DataSourceFormat == publicQuery.DataSourceFormat);
            }

            if (publicQuery.DataSourceKind != DataSourceKind.None)
            {
                retVal = retVal.Where(item => item.DataSourceKind == publicQuery.DataSourceKind);
            }

            return retVal.ToList();
        }

        private static void Sort(List<LookupSheetDataSource> items)
        {
            // Case-insensitive comparison under the current culture, so the order can vary with
            // the user's locale.
            items.Sort((a, b) => string.Compare(a.Name, b.Name, true, CultureInfo.CurrentCulture));
        }

        //----------------------------------------------------------------------

        BusinessResult<List<LookupSheetDataSource>> LoadWithIds(HashSet<Guid> ids)
        {
            var result = new BusinessResult<List<LookupSheetDataSource>>();
            // The load result is merged only so its violations reach the caller; its list is
            // replaced and items come from the cache.
            if (_itemsCache == null)
            {
                result.Merge(LoadEntities());
            }

            result.Value = new List<LookupSheetDataSource>();
            // Guid.Empty is skipped and Ids missing from the cache are dropped silently;
            // GetEntities sorts the output afterwards.
            foreach (var id in ids.Where(id => id != Guid.Empty))
            {
                LookupSheetDataSource item;
                // The null check covers a failed load that left the cache empty.
                if (_itemsCache != null && _itemsCache.TryGetValue(id, out item))
                    result.Value.Add(item);
            }

            return result;
        }

        BusinessResult<List<LookupSheetDataSource>> LoadEntities()
        {
            if (_itemsCache == null)
            {
                var result = _load();
                // The cache is keyed by Id, so a load that returns two sources with the same Id
                // throws here; a null Value from a failed load leaves the cache empty for a later retry.
                if (result.Value != null)
                    _itemsCache = result.Value.ToDictionary(item => item.Id);
                return result;
            }
            else
            {
                // Cached answers carry no violations and get a new list each time, so later
                // filtering and sorting leave the dictionary untouched.
                return new BusinessResult<List<LookupSheetDataSource>>() { Value = _itemsCache.Values.ToList() };
            }
        }

        private static BusinessResult<List<LookupSheetDataSource>> DefaultLoadData()
        {
            var result = new BusinessResult<List<LookupSheetDataSource>>();

            // Chargement des données
            var filter = new LookupSheetDataSourceFilter();
            filter.LoadingLevel = LoadingLevel.Minimal;
            // Restricts the service query to the solution's managed country, cast from its numeric
            // id.
            filter.Country = (ManagedCountry)FunctionManagerClientHelper.GetSolutionManagedCountryId(FunctionManager.Instance);


            BusinessResult br;
            LookupSheetDataSourceCollection sheetDataSourceCollection = ServiceProviderHelper<ILoadMapService>.Instance.LoadSheetDataSources(filter, out br);
            result.Merge(br);

            // Value is set only when the service returned a collection; otherwise LoadEntities
            // skips caching.
            if (sheetDataSourceCollection != null)
            {
                result.Value = sheetDataSourceCollection.ToList();
            }

            return result;
        }
    }
}
