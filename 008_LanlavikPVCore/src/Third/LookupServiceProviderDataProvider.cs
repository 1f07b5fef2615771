/*
 * Provides service provider lookup entries keyed by Guid through a globally scoped query cache,
 * loaded from ILoadThirdService with the filter passed through. A cached result is reused only
 * when the base equality check passes and the company, farm group and third kinds match. Each
 * instance listens to the external third data notifier. On a change it rebuilds an id list from
 * the cached entities plus the notified ids, clears the cache and reloads. Displayable entities
 * are then filtered by visibility, kind, exclusions and farm group or company scope, and sorted by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Lookup ServiceProvider DataProvider class
    /// </summary>
    public class LookupServiceProviderDataProvider : QueryPVDataProviderBase<LookupServiceProviderDataProvider, Guid, LookupServiceProvider, LookupServiceProviderFilter>
    {

        static LookupServiceProviderDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupServiceProvider, LookupServiceProviderFilter>(Lanlavik.ComponentModel.ObjectScope.Global);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Instanciate und cache DataProvider
        /// </summary>
        public LookupServiceProviderDataProvider()
        {
            // Subscribing per instance means every constructed provider reloads its own cache when
            // external third data changes.
            InstanceFor<Lanlavik.ComponentModel.UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.ExternalThirdDataNotifierChangedDescription).Notified += LookupServiceProviderDataProvider_Notified;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupServiceProviderFilter publicQuery, LookupServiceProviderFilter cachedQuery)
        {
            // The base comparison runs first, and the field checks below only narrow a match it
            // has already accepted.
            var result = AreEqualsEvent(publicQuery, cachedQuery);
            if (result)
            {
                result = publicQuery.CompanyId == cachedQuery.CompanyId &&
                         publicQuery.FarmGroupId == cachedQuery.FarmGroupId && 
                         publicQuery.ThirdKinds == cachedQuery.ThirdKinds;
            }
            return result;
        }

        /// <summary>
        /// Lookup external third Data notifier changed notified
        /// </summary>
        private void LookupServiceProviderDataProvider_Notified(object sender, DataChangedNotifierEventArgs e)
        {
            // Null notifications and those whose action is None leave the cache untouched.
            if (e != null && e.Action != StateContextInfoLevel.None)
            {
                // The cached entities are captured before Clear below empties them, so their ids
                // can be requested again.
                var cachedEntities = GetEntities().ToList();
                var query = new LookupServiceProviderFilter { LoadingLevel = LoadingLevel.Public };
                if (cachedEntities != null)
                {
                    // When nothing is cached and no ids were notified, IdsToLoad stays unset on
                    // the reload query.
                    if (cachedEntities.IsNotNullOrEmpty() || e.Ids.IsNotNullOrEmpty())
                    {
                        query.IdsToLoad = new HashSet<Guid>();
                        foreach (var item in cachedEntities)
                        {
                            query.IdsToLoad.Add(item.Id);
                        }
                        // For deletions only the previously cached ids are requested. For other
                        // actions the notified ids are appended, e.g. cached {A, B} with an added
                        // {C} gives {A, B, C}.
                        if ((e.Action != StateContextInfoLevel.Deleted) && (e.Ids != null))
                        {
                            foreach (var id in e.Ids)
                            {
                                if (!query.IdsToLoad.Contains(id))
                                {
                                    query.IdsToLoad.Add(id);
                                }
                            }
                        }
                    }
                }

                // Clearing before the reload makes the fresh result replace the old cache rather
                // than sit beside stale entries.
                Clear();
                GetEntities(query, out BusinessResult businessResult);
            }
        }

        /// <summary>
        /// Load serviceProviders data
        /// </summary>
        protected override IEnumerable<LookupServiceProvider> LoadData(LookupServiceProviderFilter query, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadThirdService>.Instance.LoadServiceProviders(query, out businessResult);
        }

        /// <summary>
        /// Get fetch entities
        /// </summary>
        protected override IEnumerable<LookupServiceProvider> GetDisplayableEntities(IEnumerable<LookupServiceProvider> values, LookupServiceProviderFilter parameters)
        {
            List<LookupServiceProvider> result = new List<LookupServiceProvider>();

            if (values != null)
            {
                foreach (LookupServiceProvider item in values)
                {
                    // Hidden items still pass when they are among the selected keys, so a current
                    // selection stays displayable.
                    if (item.IsVisible == 1 || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id)))
                    {
                        // The item's kind must be wholly contained in the filter's flags, e.g. a
                        // filter of Client|ServiceProvider accepts a ServiceProvider item. A
                        // filter of None accepts every kind.
                        if (((parameters.ThirdKinds & item.ThirdKind) == item.ThirdKind) || parameters.ThirdKinds == ThirdKinds.None)
                        {
                            // Items whose id is listed in AffectedIds are excluded.
                            if (parameters.AffectedIds == null || !parameters.AffectedIds.Any() || !parameters.AffectedIds.Contains(item.Id))
                            {
                                // An item matching the filter's farm group or its company is kept
                                // directly. Any other item is kept only if it has a farm group
                                // found in FarmGroupIds.
                                if (!GuidHelper.IsEqual(item.FarmGroupId, parameters.FarmGroupId) && !GuidHelper.IsEqual(item.CompanyId, parameters.CompanyId))
                                {
                                    if (parameters.FarmGroupIds == null) 
                                    {
                                        continue; 
                                    }
                                    if (!item.FarmGroupId.HasValue)  
                                    {
                                        continue; 
                                    }
                                    if (!parameters.FarmGroupIds.Contains(item.FarmGroupId.Value))
                                    {
                                        continue;
                                    }
                                }
                                result.Add(item);
                            }
                        }
                    }
                }
            }

            // The result is ordered by Name.
            return result.OrderBy(item => item.Name);
        }
    }
}
