/*
 * Serves LookupFertiCeiling entities keyed by Guid, loaded from
 * ILoadFertilizingService.LoadFertiCeilings with the given filter. The out-parameter overload
 * reuses the plain load, so both paths share one service call and one result.
 * GetDisplayableEntities then drops the ceilings listed in the filter's AffectedIds and sorts the
 * rest by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    /// <summary>
    /// Lookup FertiCeiling DataProvider
    /// </summary>
    public class LookupFertiCeilingDataProvider : DataProviderBase<Guid, LookupFertiCeiling, LookupFertiCeilingFilter>
    {
        /// <summary>
        /// Description
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupFertiCeilingDataProvider> Description = new BusinessDataProviderDescription<LookupFertiCeilingDataProvider>(Lanlavik.ComponentModel.ObjectScope.Transient);
        
        /// <summary>
        /// Load entities
        /// </summary>
        /// <param name="parameters">Parameters of search</param>
        /// <param name="loadingKind">Loading Kind</param>
        /// <returns>List of entities Result of operation</returns>
        protected override BusinessResult<IEnumerable<LookupFertiCeiling>> LoadEntities(LookupFertiCeilingFilter parameters, LoadingKind loadingKind)
        {
            // Typed as an IEnumerable result because the service returns the collection type, and
            // generic classes are not covariant.
            BusinessResult<IEnumerable<LookupFertiCeiling>> loadingResult = new BusinessResult<IEnumerable<LookupFertiCeiling>>();
            
            // The filter is passed to the service unchanged; any filtering by AffectedIds happens
            // later, in GetDisplayableEntities.
            BusinessResult<LookupFertiCeilingCollection> nativeLoadingResult = ServiceProviderHelper<ILoadFertilizingService>.Instance.LoadFertiCeilings(parameters);

            // Merging brings over the service outcome, and the value is then copied across so
            // callers read it through the widened type.
            loadingResult.Merge(nativeLoadingResult);
            loadingResult.Value = nativeLoadingResult.Value;
            
            return loadingResult;
        }

        /// <summary>
        /// Load entities
        /// </summary>
        /// <param name="parameters">Parameters of search</param>
        /// <param name="loadingKind">Loading Kind</param>
        /// <param name="businessResult">businessResult</param>
        /// <returns>List of entities Result of operation</returns>
        protected override IEnumerable<LookupFertiCeiling> LoadEntities(LookupFertiCeilingFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // Delegates to the overload above, so a load makes a single service call. The generic
            // result is handed out as its base BusinessResult, and the value is returned
            // separately.
            var result = LoadEntities(parameters, loadingKind);
            businessResult = result;
            return result.Value;
        }

        /// <summary>
        /// Gets displayable entities
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="parameters">Loading filter conditions</param>
        /// <returns>Displayable entities</returns>
        protected override IEnumerable<LookupFertiCeiling> GetDisplayableEntities(IEnumerable<LookupFertiCeiling> values, LookupFertiCeilingFilter parameters)
        {
            var displayablesFertiCeiling = new List<LookupFertiCeiling>();

            foreach (var fertiCeiling in values)
            {
                // A ceiling is kept when AffectedIds is null or empty, or does not contain its Id.
                // For example, values A (id 1) and B (id 2) with AffectedIds {2} leave only A.
                if (parameters.AffectedIds == null || !parameters.AffectedIds.Any() || !parameters.AffectedIds.Contains(fertiCeiling.Id))
                {
                    displayablesFertiCeiling.Add(fertiCeiling);
                }
            }

            // The kept ceilings are returned ordered by Name through OrderBy, which is lazy, so
            // the sorting runs when the caller enumerates the result.
            return displayablesFertiCeiling.OrderBy(supply => supply.Name);
        }
    }
}
