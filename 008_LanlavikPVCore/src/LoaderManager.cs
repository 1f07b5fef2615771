using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core
{
    #region LoaderManager
    /// <summary>
    /// Provides methods to call <see cref="ILoader<TEntity, TFilter>">ILoader</see> instance correctly according to loading mode
    /// <br/>It wraps call of <see cref="ILoader<TEntity, TFilter>.LoadData">LoadData</see> method, to do special preparation and treatment about
    /// business result generated.
    /// </summary>
    public static class LoaderManager
    {
        /// <summary>
        /// Thresholds cached per concept for the whole process; a concept is asked of the service
        /// only until one call succeeds.
        /// </summary>
        private static Dictionary<ThresholdConcept, Threshold> _thresholdConcepts;

        static LoaderManager()
        {
            _thresholdConcepts = new Dictionary<ThresholdConcept, Threshold>();
        }

        /// <summary>
        /// Uses <see cref="LoadingType">loading type</see> define with call method of <paramref name="loader"/> instance
        /// </summary>
        /// <typeparam name="TEntity">Type of entities expected by <see cref="ILoader<TEntity, TFilter>">ILoader</see> instance</typeparam>
        /// <typeparam name="TFilter">Type of filter attended by <see cref="ILoader<TEntity, TFilter>">ILoader</see> instance</typeparam>
        /// <param name="loadingType">Loading type to apply</param>
        /// <param name="concept"><see cref="ThresholdConcept">concept</see> which will be used</param>
        /// <param name="filter">Filter used to select entities</param>
        /// <param name="loader"><see cref="ILoader<TEntity, TFilter>">ILoader</see> instance to call when loading</param>
        /// <returns>Business result containing entities and information about load success or failure</returns>
        public static BusinessResult<List<TEntity>> Load<TEntity, TFilter>(LoadingType loadingType, ThresholdConcept concept, TFilter filter, ILoader<TEntity, TFilter> loader)
            where TFilter : FilterBase
        {
            BusinessResult<List<TEntity>> br = new BusinessResult<List<TEntity>>();
            try
            {
                Hourglass.StartWait();
                // Works on a clone so the caller's filter keeps its own loading type, threshold
                // and last loaded id.
                TFilter filterToUse = filter.Clone() as TFilter;
                filterToUse.LoadingType = loadingType;
                br.Merge(AffectThresholdToFilter(concept, filterToUse));

                if (br.IsSuccess)
                {
                    BusinessResult<List<TEntity>> brLoad = LoadEntitiesByBlock(filterToUse, loader);
                    br.Merge(brLoad);
                    if (br.IsSuccess)
                    {
                        // The value is taken only when every step succeeded; otherwise the result
                        // carries the errors and no entity list.
                        br.Value = brLoad.Value;
                    }
                }
            }
            finally
            {
                // The wait cursor is stopped even when loading throws.
                Hourglass.StopWait();
            }

            return br;
        }

        /// <summary>
        /// Sets the input threshold of filter with the concept value
        /// </summary>
        /// <param name="concept">the concept to use</param>
        /// <param name="filter">the filter in which to set the input threshold</param>
        /// <returns>whether the threshold was found and therefore applicable</returns>
        private static BusinessResult<Threshold> AffectThresholdToFilter(ThresholdConcept concept, FilterBase filter)
        {
            BusinessResult<Threshold> br = null;
            // A failed service call leaves the concept uncached and the filter threshold unset,
            // and the failure is returned.
            if (!_thresholdConcepts.ContainsKey(concept))
            {
                br = ServiceProviderHelper<IThresholdService>.Instance.GetThreshold(concept);
                if (br.IsSuccess)
                {
                    _thresholdConcepts.Add(concept, br.Value);
                }
            }
            else
            {
                // A cached concept yields an empty result so the caller's merge adds nothing.
                br = new BusinessResult<Threshold>();
            }

            Threshold threshold;
            if (_thresholdConcepts.TryGetValue(concept, out threshold))
            {
                filter.InputThreshold = threshold;
            }

            return br;
        }

        /// <summary>
        /// Loads entities by block of thresholds
        /// </summary>
        /// <typeparam name="TEntity">Type of entities</typeparam>
        /// <typeparam name="TFilter">Type of filter</typeparam>
        /// <param name="filter">Filter</param>
        /// <param name="loader">Loader responsible of data loading</param>
        /// <returns>List of entities</returns>
        private static BusinessResult<List<TEntity>> LoadEntitiesByBlock<TEntity, TFilter>(TFilter filter, ILoader<TEntity, TFilter> loader)
            where TFilter : FilterBase
        {
            BusinessResult<List<TEntity>> brMain = new BusinessResult<List<TEntity>>()
            {
                Value = new List<TEntity>()
            };
            // Block numbers start at 1; the first block is always requested when the result is
            // still successful.
            int blockNumber = 1;
            int entitiesCount = 0;
            while (GetWhileCondition(filter, blockNumber, entitiesCount, brMain))
            {
                BusinessResult<List<TEntity>> br = loader.LoadData(filter);
                brMain.Merge(br);
                if (brMain.IsSuccess)
                {
                    // The size of the last block decides whether another block is requested.
                    entitiesCount = br.Value.Count;
                    if (entitiesCount > 0)
                    {
                        // Paging is keyset based: the next call starts after the key of the last
                        // entity, which must be a Guid.
                        filter.LastLoadedId = (Guid)EntityKey.GetKey(br.Value.Last());
                        brMain.Value.AddRange(br.Value);
                    }

                    // A failed block stops the loop through the success check, so the counter is
                    // not advanced.
                    blockNumber++;
                }
            }

            return brMain;
        }

        /// <summary>
        /// Loops while the result succeeds and, after the first block, the previous block was
        /// exactly threshold Value long. In Unlimited mode the block count is also capped by
        /// BlockValue; with BlockValue 3, blocks 1 to 3 are loaded at most.
        /// </summary>
        private static bool GetWhileCondition(FilterBase filter, int blockNumber, int entitiesCount, BusinessResult br)
        {
            bool isWhileConditionSuccess = br.IsSuccess;
            if (blockNumber > 1)
            {
                isWhileConditionSuccess &= entitiesCount == filter.InputThreshold.Value;
            }

            if (filter.LoadingType == LoadingType.Unlimited)
            {
                isWhileConditionSuccess &= !(blockNumber > filter.InputThreshold.BlockValue);
            }

            return isWhileConditionSuccess;
        }
    }
    #endregion
}
