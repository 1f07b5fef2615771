/*
 * Loads LookupSpecification entities for a lookup through the specification loading service and
 * keeps query results in an application-scoped cache. The static constructor sets up that cache
 * and a comparison deciding whether a cached filter can answer a new one. LoadData turns a filter
 * into DefaultFilterSettings and calls the service. GetDisplayableEntities then narrows the loaded
 * entities and sorts them by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Core.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.Windows.Lookups;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    // Do not modify generated classes, use class extension instead.

    /// <summary>
    /// Class providing <see cref="Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification"/> data from the specification loading service.
    /// </summary>
    public sealed class LookupSpecificationDataProvider : QueryPVDataProviderBase<LookupSpecificationDataProvider, Guid, Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification, Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecificationFilter>
    {
        static LookupSpecificationDataProvider()
        {
            // The cache is registered with ObjectScope.Application, so its entries are shared by
            // every caller of this provider rather than held per instance.
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification, Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecificationFilter>(ObjectScope.Application);
            // The handler decides when a new filter may reuse a cached result; a filter field left
            // out of it lets two filters that differ only in that field share one result.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }
        private static Boolean QueryCacheDescription_AreEqualsEvent(LookupSpecificationFilter publicQuery, LookupSpecificationFilter cachedQuery)
        {
            Boolean result = false;

            // The base comparison runs first; if it returns false, the list and harvest-year
            // comparisons are skipped and the filters count as different.
            result = AreEqualsEvent(publicQuery, cachedQuery);
            if (result)
            {
                // Each check is chained with &&, so the first mismatch among farms, farm groups,
                // companies and harvest year makes the whole result false.
                result = EqualsHelper<Guid>.AreEquals(publicQuery.FarmIds, cachedQuery.FarmIds);
                result = result && EqualsHelper<Guid>.AreEquals(publicQuery.FarmGroupIds, cachedQuery.FarmGroupIds);
                result = result && EqualsHelper<Guid>.AreEquals(publicQuery.CompanyIds, cachedQuery.CompanyIds);
                result = result && publicQuery.HarvestYearId.Equals(cachedQuery.HarvestYearId);
            }

            return result;
        }

        /// <summary>
        /// Calls method that retrieves the entities and provides conditions to the calling method.
        /// </summary>
        /// <param name="query">Parameters of the data recovery query.</param>
        /// <param name="businessResult">Output processing result holder.</param>
        /// <returns>List of entities matching the query.</returns>
        protected override IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification> LoadData(LookupSpecificationFilter query, out Lanlavik.Data.BusinessResult businessResult)
        {
            List<Guid> lstFarmIds;
            // A null list stays null and a non-empty list is passed as is; only an empty list is
            // swapped for a new empty list, so the settings never share an empty list instance
            // with the query.
            if (query.FarmIds != null && query.FarmIds.Count == 0)
            {
                lstFarmIds = new List<Guid>();
            }
            else
            {
                lstFarmIds = query.FarmIds;
            }

            List<Guid> lstFarmGroupIds;
            if (query.FarmGroupIds != null && query.FarmGroupIds.Count == 0)
            {
                lstFarmGroupIds = new List<Guid>();
            }
            else
            {
                lstFarmGroupIds = query.FarmGroupIds;
            }

            List<Guid> lstCompanyIds;
            if (query.CompanyIds != null && query.CompanyIds.Count == 0)
            {
                lstCompanyIds = new List<Guid>();
            }
            else
            {
                lstCompanyIds = query.CompanyIds;
            }

            DefaultFilterSettings defaultFilterSettings = new DefaultFilterSettings() { FarmIds = lstFarmIds, FarmGroupIds = lstFarmGroupIds, CompanyIds = lstCompanyIds, HarvestYearId = query.HarvestYearId };

            // IdsToLoad is copied into a new list when present and sent as null otherwise.
            var result = ServiceProviderHelper<ILoadSpecificationService>.Instance.LoadSpecifications(query.PlotId, query.IdsToLoad == null ? null : query.IdsToLoad.ToList(), defaultFilterSettings, query.IsSpecificationUsedOnly, query.FilterOnFarmPlot, query.FilterValue);
            // The service result is returned both as the business result for the caller to check
            // and as the entity list.
            businessResult = result;
            return result.Value;
        }

        /// <summary>
        /// Filters the list of entities for display in the lookup.
        /// </summary>
        /// <param name="values">List of entities to filter.</param>
        /// <param name="parameters">Parameters of the lookup.</param>
        /// <returns>List of entities visible in the lookup.</returns>
        protected override IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification> GetDisplayableEntities(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification> values, LookupSpecificationFilter parameters)
        {
            return values.Where<Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification>(delegate (Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification value)
            {
                // With AffectedIds, SelectedKeys and IdsToLoad all null, every entity passes.
                // Otherwise an entity passes when it is outside AffectedIds or inside
                // SelectedKeys, and any non-null IdsToLoad lets every entity through. Example:
                // AffectedIds = {A} alone keeps B and drops A.
                return parameters.AffectedIds != null || parameters.SelectedKeys != null || parameters.IdsToLoad != null ? (parameters.AffectedIds != null && !parameters.AffectedIds.Contains(value.Id)) || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(value.Id)) || parameters.IdsToLoad != null : true;
            }).Where<Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification>(delegate (Lanlavik.PV.Common.Parcels.Plot.Specification.LookupSpecification value)
            {
                // When IsOnlyVisible is false, all pass; when true, visible entities pass, and a
                // hidden one passes only if it is in SelectedKeys or IdsToLoad, so a selected
                // hidden entry still appears.
                return !parameters.IsOnlyVisible || value.IsVisible || parameters.IsOnlyVisible && (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(value.Id) || parameters.IdsToLoad != null && parameters.IdsToLoad.Contains(value.Id));
            }).OrderBy(value => value.Name);
        }
    }
}
