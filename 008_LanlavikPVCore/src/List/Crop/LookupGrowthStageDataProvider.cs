/*
 * Serves growth stages to lookups from a session-scoped query cache. Each instance subscribes to
 * the growth-stage change notifier and calls InvalidateAllQueries whenever it is notified. The
 * static constructor registers the cache and a field-by-field filter comparison.
 * GetDisplayableEntities filters and orders results by loading level, and GetEntityByQuery answers
 * single-entity name searches from the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// See help on class <see cref="Lanlavik.PV.Core.List.Crop.LookupGrowthStageDataProvider"/>
    /// </summary>
    public class LookupGrowthStageDataProvider :
        QueryPVDataProviderBase<LookupGrowthStageDataProvider, Guid, LookupGrowthStage, LookupGrowthStageFilter>
    {
        #region Constructors

        /// <summary>
        /// Constructor for <see cref="LookupGrowthStageDataProvider"/>
        /// </summary>
        public LookupGrowthStageDataProvider()
        {
            // Every instance that is constructed adds its own handler to the notifier obtained
            // through this description.
            InstanceFor<UINotifier<GrowthStageDataChangedNotifierEventArgs>>(
                ListDataChangedNotifierDescriptions.GrowthStageDataNotifierChangedDescription).Notified += LookupGrowthStageDataProvider_Notified;
        }
        #endregion Constructors

        #region Public Event Handlers

        private void LookupGrowthStageDataProvider_Notified(object sender, GrowthStageDataChangedNotifierEventArgs e)
        {
            // InvalidateAllQueries is called for any notification, whatever the event arguments
            // hold.
            InvalidateAllQueries();
        }

        #endregion Public Event Handlers

        #region Protected Methods

        private static bool QueryCacheDescription_AreEqualsEvent(LookupGrowthStageFilter publicQuery, LookupGrowthStageFilter cachedQuery)
        {
            // Filters count as equal only when all eight listed fields match. So filters that
            // differ only in FilterValue, such as "a" and "ab", are cached separately.
            return publicQuery.BotanicalSpeciesId == cachedQuery.BotanicalSpeciesId &&
                publicQuery.CanCreateUserDataFromReferential == cachedQuery.CanCreateUserDataFromReferential &&
                publicQuery.DataKinds == cachedQuery.DataKinds &&
                publicQuery.FilterValue == cachedQuery.FilterValue &&
                publicQuery.FilterValueMinLength == cachedQuery.FilterValueMinLength &&
                EqualsHelper<Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
                publicQuery.LoadingLevel == cachedQuery.LoadingLevel &&
                EqualsHelper<Guid>.AreEquals(publicQuery.SelectedKeys, cachedQuery.SelectedKeys);
        }

        protected override IEnumerable<LookupGrowthStage> LoadData(LookupGrowthStageFilter query, out Data.BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadListService>.Instance.LoadGrowthStages(query, out businessResult);
        }

        protected override IEnumerable<LookupGrowthStage> GetDisplayableEntities(IEnumerable<LookupGrowthStage> values, LookupGrowthStageFilter parameters)
        {
            // The values are materialized once so that the filtering and sorting below work on a
            // fixed list.
            List<LookupGrowthStage> growthStages = values.ToList();

            if (parameters.LoadingLevel == LoadingLevel.IdReferenced)
            {
                // IdReferenced results keep only the filter's species, put IsReferential 0 entries
                // ahead of 1, and sort each group by Order. For example, stages (IsReferential 1,
                // Order 2), (0, 5) and (0, 1) come out in the order 1, 5, 2.
                return growthStages.Where((item) => item.BotanicalSpeciesId == parameters.BotanicalSpeciesId).OrderBy((item) => item.IsReferential).ThenBy((item) => item.Order);
            }
            else
            {
                // Other loading levels keep every species and sort by Order alone.
                return growthStages.OrderBy((item) => item.Order);
            }
        }

        protected override LookupGrowthStage GetEntityByQuery(LookupGrowthStageFilter query, IEnumerable<LookupGrowthStage> cachedEntities)
        {
            if (query.LoadingLevel == LoadingLevel.SingleEntity && query.FilterValue != null)
            {
                // A BotanicalSpeciesId of 0 drops the species condition, so the first stage with
                // that name in any species is returned.
                if (query.BotanicalSpeciesId != 0)
                {
                    return cachedEntities.FirstOrDefault((growthStage) => growthStage.BotanicalSpeciesId == query.BotanicalSpeciesId && growthStage.Name == query.FilterValue);
                }
                else
                {
                    return cachedEntities.FirstOrDefault((growthStage) => growthStage.Name == query.FilterValue);
                }
            }
            return null;
        }

        #endregion Protected Methods
        /// <summary>
        /// Description for <see cref="LookupGrowthStageDataProviderDescription"/>
        /// </summary>
        /// <remarks><para>Provides all static fields to describe <see cref="LookupGrowthStageDataProvider"/>.</para></remarks>
        static LookupGrowthStageDataProvider()
        {
            // A static constructor runs once before the type's first use, installing the
            // session-scoped cache and its equality handler before any instance loads data.
            QueryBusinessDataProviderBase<LookupGrowthStageDataProvider, Guid, LookupGrowthStage, LookupGrowthStageFilter, LookupGrowthStageFilter>.
                Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupGrowthStage, LookupGrowthStageFilter>(ObjectScope.Session);
            QueryBusinessDataProviderBase<LookupGrowthStageDataProvider, Guid, LookupGrowthStage, LookupGrowthStageFilter, LookupGrowthStageFilter>.
                Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }
    }
}
