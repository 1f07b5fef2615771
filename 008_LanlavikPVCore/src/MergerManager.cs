using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core
{
    #region MergerManager
    /// <summary>
    /// Provides methods to call correctly a merging <see cref="IMerger<TEntity, TFilter>">IMerger</see> instance according to loading mode
    /// <br/>This class uses <see cref="IMerger<TEntity, TFilter>">IMerger</see> instance to merge entities with a data store
    /// </summary>
    public static class MergerManager
    {
        /// <summary>
        /// Thresholds loaded once per process; a failed load stores its null value and the service
        /// is tried again on the next merge.
        /// </summary>
        private static ThresholdCollection _thresholds;

        /// <summary>
        /// Uses <see cref="LoadingType">loading type</see> define with call method of <paramref name="merger"/> instance
        /// </summary>
        /// <typeparam name="TEntity">Type of entities expected by <see cref="IMerger<TEntity, TFilter>">IMerger</see> instance</typeparam>
        /// <typeparam name="TFilter">Type of filter attended by <see cref="IMerger<TEntity, TFilter>">IMerger</see> instance</typeparam>
        /// <param name="entities">List of entities to merge</param>
        /// <param name="filter">Filter used to retrieve merging data</param>
        /// <param name="merger"><see cref="IMerger<TEntity, TFilter>">IMerger</see> instance used to merge</param>
        /// <returns>Business result containing information about merging success or failure</returns>
        public static BusinessResult Merge<TEntity, TFilter>(List<TEntity> entities, TFilter filter, IMerger<TEntity, TFilter> merger)
             where TFilter : FilterBase
        {
            return MergeByBlock(entities, filter, merger.MergeData);
        }

        /// <summary>
        /// Merge entities by block
        /// </summary>
        /// <typeparam name="TEntity">Type of entities</typeparam>
        /// <typeparam name="TFilter">Type of filter</typeparam>
        /// <param name="entities">List of entities to merge</param>
        /// <param name="filter">Filter</param>
        /// <param name="func">Function merging a block of entities</param>
        /// <returns>Business result of the merge</returns>
        private static BusinessResult MergeByBlock<TEntity, TFilter>(List<TEntity> entities, TFilter filter, Func<List<TEntity>, TFilter, BusinessResult> func)
            where TFilter : FilterBase
        {
            BusinessResult result = new BusinessResult();
            BusinessResult<ThresholdCollection> brThresholds = GetThresholds();
            result.Merge(brThresholds);
            // Without thresholds, or with an empty collection, nothing is merged and the result
            // stays successful.
            if (result.IsSuccess &&
                brThresholds.Value != null && brThresholds.Value.Any())
            {
                int thresholdValue = ThresholdRule.GetThresholdConceptValue<TEntity>(brThresholds.Value);
                // A zero or negative threshold also skips merging entirely, avoiding a division by
                // zero.
                if (thresholdValue > 0)
                {
                    List<TEntity> entitiesPartial = new List<TEntity>();
                    // Ceiling division: 25 entities with a threshold of 10 give 2 full blocks plus
                    // 1 partial block, 3 in all.
                    int nbIteration = entities.Count() / thresholdValue +
                        (entities.Count() % thresholdValue == 0 ? 0 : 1);

                    for (int indexBlock = 0; indexBlock < nbIteration; indexBlock++)
                    {
                        // The same list is reused for every block, so the merge function must not
                        // keep a reference to it after it returns.
                        entitiesPartial.Clear();
                        // Last block takes only the remainder: with 25 entities and threshold 10,
                        // block index 2 takes 5 entities starting at 20.
                        entitiesPartial.AddRange(entities.GetRange(indexBlock * thresholdValue,
                            indexBlock * thresholdValue + thresholdValue > entities.Count ? entities.Count - indexBlock * thresholdValue : thresholdValue));

                        result.Merge(func(entitiesPartial, filter));
                        // Stops at the first failed block; blocks merged before it are not undone
                        // here.
                        if (result.IsSuccess == false)
                        {
                            return result;
                        }
                    }
                }
            }

            return result;
        }

        private static BusinessResult<ThresholdCollection> GetThresholds()
        {
            BusinessResult<ThresholdCollection> result = new BusinessResult<ThresholdCollection>();
            if (null == _thresholds)
            {
                BusinessResult<ThresholdCollection> br = ServiceProviderHelper<IThresholdService>.Instance.GetThresholds(ServiceProvider.Instance.CurrentConfigurationType);
                _thresholds = br.Value;
                result.Merge(br);
            }
                
            result.Value = _thresholds;
            return result;
        }
    }
    #endregion
}
