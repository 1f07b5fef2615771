/*
 * Supplies PAC crops to a lookup: it loads them through the list-loading service and caches
 * results at domain scope. The static constructor registers that cache and an equality handler
 * that decides whether a cached query matches a new one. ConvertToCachedQuery copies SelectedKeys
 * onto the cached query so that this comparison can see them. GetDisplayableEntities narrows the
 * loaded crops to what the lookup shows, and GetEntityByQuery picks one crop for ad hoc text
 * filtering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Lookups;
using Environment = System.Environment;
using TraceEventParameters = Lanlavik.Diagnostics.Tracing.TraceEventParameters;

namespace Lanlavik.PV.Core.List.Crop
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class LookupPACCropDataProvider : QueryPVDataProviderBase<LookupPACCropDataProvider, Guid, LookupPACCrop, LookupPACCropFilter>, ILookupPACCropDataProvider
    {
        static LookupPACCropDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupPACCrop, LookupPACCropFilter>(ObjectScope.Domain);
  
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// The base comparison must pass first. After that, the species, the ids to load, farms,
        /// harvest year, selected keys, filter value, loading level and both crop-kind flags must
        /// also match. The ids to load are compared by content with AreEquals.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupPACCropFilter publicQuery, LookupPACCropFilter cachedQuery)
        {
            var res = AreEqualsEvent(publicQuery, cachedQuery);

            if (res)
            {
                res = publicQuery.BotanicalSpeciesId == cachedQuery.BotanicalSpeciesId
                      && publicQuery.IdsToLoad.AreEquals(cachedQuery.IdsToLoad)
                      && publicQuery.FarmIds == cachedQuery.FarmIds
                      && publicQuery.HarvestYearId == cachedQuery.HarvestYearId
                      && publicQuery.SelectedKeys == cachedQuery.SelectedKeys
                      && publicQuery.FilterValue == cachedQuery.FilterValue
                      && publicQuery.LoadingLevel == cachedQuery.LoadingLevel
                      && publicQuery.SecondaryPACCropOnly == cachedQuery.SecondaryPACCropOnly
                      && publicQuery.InterPlantingCropOnly == cachedQuery.InterPlantingCropOnly;
            }

            return res;
        }

        protected override LookupPACCropFilter ConvertToCachedQuery(LookupPACCropFilter publicQuery)
        {
            var cachedQuery = base.ConvertToCachedQuery(publicQuery);
           
            cachedQuery.SelectedKeys = publicQuery.SelectedKeys;

            return cachedQuery;
        }

        protected override IEnumerable<LookupPACCrop> LoadData(LookupPACCropFilter query, out BusinessResult businessResult)
        {
            try
            {
                // An Undefined loading level is only recorded, as a trace event that carries the
                // current stack trace, and the load below still runs. Any exception raised while
                // tracing is caught and ignored, so it cannot stop the load.
                if (query.LoadingLevel == LoadingLevel.Undefined)
                {
                    var eventArgs = new TraceEventParameters();
                    eventArgs.SetProperty("CallStack", Environment.StackTrace);
                    Trace.TrackEvent("SuiviBug774602_LoadingLevelNull_LoadPACCrops", eventArgs);
                }
            }
            catch (Exception )
            {
                
            }

            return ServiceProviderHelper<ILoadListService>.Instance.LoadPACCrops(query, out businessResult);
        }

        /// <summary>
        /// When SecondaryPACCropOnly is null, the result is the visible crops of the requested
        /// species sorted by name, plus the other visible crops, minus ExcludedPACCropIds. Hidden
        /// selected crops are added last. For example, with species 5: A has species [5] and is
        /// visible, B has no species and is visible, C has [5], is hidden and is selected. The
        /// result is A, B and then C. When the flag has a value, the loaded values pass through
        /// unchanged, apart from the hidden selected crops being unioned in.
        /// </summary>
        protected override IEnumerable<LookupPACCrop> GetDisplayableEntities(IEnumerable<LookupPACCrop> values,
                                                                             LookupPACCropFilter parameters)
        {
            var result = values;
            IEnumerable<LookupPACCrop> selectedPacCrop = null;
            IEnumerable<LookupPACCrop> otherPACcrops = null;

            // Hidden selected crops are taken from the raw values before any filtering, because
            // the species filters below keep only crops with IsVisible 1.
            if (!parameters.SelectedKeys.IsNullOrEmpty())
            {
                selectedPacCrop = values.Where(item => (item.IsVisible == 0) &&
                (parameters.SelectedKeys.Contains(item.Id))).ToList();
            }

            if (!parameters.SecondaryPACCropOnly.HasValue)
            {
                result = GetBotanicalPACCrops(result, parameters);
            }

            if (!parameters.SecondaryPACCropOnly.HasValue)
            {
                otherPACcrops = GetOtherPACCrops(values, parameters);
            }

            if (otherPACcrops != null && otherPACcrops.Any())
            {
                result = result.Union(otherPACcrops);
            }

            if (parameters.ExcludedPACCropIds != null)
            {
                if (!parameters.SecondaryPACCropOnly.HasValue)
                {
                    result = result.Where(item => !parameters.ExcludedPACCropIds.Contains(item.Id));
                }
            }

            // This runs after the exclusion step, so a hidden selected crop is returned even when
            // its id is in ExcludedPACCropIds.
            if (!parameters.SelectedKeys.IsNullOrEmpty())
            {
                result = result.Union(selectedPacCrop);
            }

            return result;
        }

        /// <summary>
        /// Yields nothing when BotanicalSpeciesId is zero or negative.
        /// </summary>
        private static IEnumerable<LookupPACCrop> GetBotanicalPACCrops(IEnumerable<LookupPACCrop> values,
                                                                       LookupPACCropFilter parameters)
        {
            return values.Where(item => parameters.BotanicalSpeciesId > 0 && item.BotanicalSpeciesIds != null && item.BotanicalSpeciesIds.Contains(parameters.BotanicalSpeciesId)
                                        && item.IsVisible == 1)
                .OrderBy(item => item.Name);
        }

        /// <summary>
        /// Returns visible crops that have no species list, or whose list lacks the requested
        /// species. Together with GetBotanicalPACCrops, this splits the visible crops into two
        /// groups, each sorted by name.
        /// </summary>
        private static IEnumerable<LookupPACCrop> GetOtherPACCrops(IEnumerable<LookupPACCrop> values,
                                                                   LookupPACCropFilter parameters)
        {
            return values.Where(item => (EnumerableHelper.IsNullOrEmpty(item.BotanicalSpeciesIds) ||
                                         !item.BotanicalSpeciesIds.Contains(parameters.BotanicalSpeciesId)) &&
                                        item.IsVisible == 1).OrderBy(item => item.Name);
        }

        /// <summary>
        /// Only an Adhoc query with a filter value picks a crop; every other query gets null. A
        /// visible crop of the requested species is preferred. If there is none, the first visible
        /// crop without species is taken. When BotanicalSpeciesId is zero or negative, the first
        /// visible crop is taken.
        /// </summary>
        protected override LookupPACCrop GetEntityByQuery(LookupPACCropFilter query, IEnumerable<LookupPACCrop> cachedEntities)
        {
            if (query.LoadingLevel == LoadingLevel.Adhoc && query.FilterValue != null)
            {
                if (cachedEntities.Where(pacCrop => query.BotanicalSpeciesId > 0 && pacCrop.BotanicalSpeciesIds != null && pacCrop.BotanicalSpeciesIds.Contains(query.BotanicalSpeciesId) && pacCrop.IsVisible == 1).IsNullOrEmpty())
                {
                    return cachedEntities.FirstOrDefault(
                        pacCrop =>
                                (query.BotanicalSpeciesId > 0 && pacCrop.BotanicalSpeciesIds.IsNullOrEmpty()
                                                              && pacCrop.IsVisible == 1)
                                || (query.BotanicalSpeciesId <= 0 && pacCrop.IsVisible == 1));
                }

                return cachedEntities.FirstOrDefault(pacCrop => query.BotanicalSpeciesId > 0 && pacCrop.BotanicalSpeciesIds != null && pacCrop.BotanicalSpeciesIds.Contains(query.BotanicalSpeciesId)
                                                                && pacCrop.IsVisible == 1);
            }

            return null;
        }

        /// <summary>
        /// Exposes the inherited single-crop lookup through ILookupPACCropDataProvider.
        /// </summary>
        LookupPACCrop ILookupPACCropDataProvider.GetEntity(Guid pacCropId)
        {
            return GetEntity(pacCropId);
        }
    }
}
