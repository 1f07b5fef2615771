#region header

using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lanlavik;
using Lanlavik.Configuration;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Diagnostics;
using Lanlavik.Security;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.DataProvider;

#endregion // header
#pragma warning disable 0105

namespace Lanlavik.PV.Core.Third.Farm
{
	public partial class LookupFarmGroupDataProvider : QueryPVDataProviderBase<LookupFarmGroupDataProvider, System.Guid, LookupFarmGroup, LookupFarmGroupFilter>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="LookupFarmGroupDataProvider"/> class.
        /// </summary>
        public LookupFarmGroupDataProvider()
        {
            // Any change notification on farm data empties this provider's cache, so the next
            // lookup reloads from the service rather than showing stale groups.
            this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.FarmDataNotifierChangedDescription).Notified += LookupFarmGroupDataProvider_Notified;
        }

        /// <summary>
        /// Description of <see cref="LookupFarmGroup"/> class.
        /// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static LookupFarmGroupDataProvider()
        {
        	// Application scope means one cache is shared by every instance of this provider. The
        	// static constructor sets it up once per AppDomain.
        	Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupFarmGroup, LookupFarmGroupFilter>(ObjectScope.Application);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }
        
        /// <summary>
        /// Determines whether the specified public query parameter match with the cached query parameter.
        /// </summary>
        /// <param name="publicQuery">Public query parameter to match.</param>
		/// <param name="cachedQuery">Cached query parameter to match.</param>
        /// <returns><c>true</c> if public query match cached query; otherwise <c>false</c>.</returns>
		private static bool QueryCacheDescription_AreEqualsEvent(LookupFarmGroupFilter publicQuery, LookupFarmGroupFilter cachedQuery)
        {
            // The base comparison runs first. The field-by-field check only runs when the base
            // check passes. Every filter property that changes the server result must be listed
            // here; otherwise two different queries would share one cache entry.
            bool result = AreEqualsEvent(publicQuery, cachedQuery);
            if (result)
            {
                result = 
                EqualsHelper<string>.AreEquals(publicQuery.CityIds, cachedQuery.CityIds) &&
EqualsHelper<System.Guid>.AreEquals(publicQuery.CompanyIds, cachedQuery.CompanyIds) &&
EqualsHelper<System.Guid>.AreEquals(publicQuery.CompanyLaborIds, cachedQuery.CompanyLaborIds) &&
EqualsHelper<System.Guid>.AreEquals(publicQuery.FarmIds, cachedQuery.FarmIds) &&
EqualsHelper<System.Guid>.AreEquals(publicQuery.FarmGroupIds, cachedQuery.FarmGroupIds) &&
publicQuery.FilterValue == cachedQuery.FilterValue &&
publicQuery.FilterValueMinLength == cachedQuery.FilterValueMinLength &&
EqualsHelper<System.Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
publicQuery.LoadingLevel == cachedQuery.LoadingLevel &&
publicQuery.FarmName == cachedQuery.FarmName &&
publicQuery.FarmCode == cachedQuery.FarmCode &&
publicQuery.Name == cachedQuery.Name &&
publicQuery.FarmNationalIdentification == cachedQuery.FarmNationalIdentification &&
publicQuery.FarmPACIdentification == cachedQuery.FarmPACIdentification &&
publicQuery.GetAllFarmGroups == cachedQuery.GetAllFarmGroups;
            }

            return result;
        }
        /// <summary>
        /// Load LookupFarmGroups from remote service.
        /// </summary>
        /// <param name="query">A <see cref="LookupFarmGroupFilter"/>.</param>
        /// <param name="businessResult">An output <see cref="BusinessResult"/>.</param>
        /// <returns>A <see cref="IEnumerable{LookupFarmGroup}"/> containing <see cref="LookupFarmGroup"/>.</returns>
        protected override IEnumerable<LookupFarmGroup> LoadData(LookupFarmGroupFilter query, out BusinessResult businessResult) 
        {
            // Pas de catch
            return this.InstanceOf<ILoadThirdService>().LoadFarmGroups(query, out businessResult);
            // Fin pas de catch
        }
/// <summary>
        /// Convert a public query to a cached query.
        /// </summary>
        /// <param name="publicQuery">Public parameter to transform in cached parameter.</param>
        /// <returns>A <see cref="QueryParamsBase{K}"/> inheritance based on the cached query type if exists; otherwise <see cref="QueryBatchParams{K}"/>.</returns>
        protected override LookupFarmGroupFilter ConvertToCachedQuery(LookupFarmGroupFilter publicQuery)
        {
            LookupFarmGroupFilter cachedQuery = base.ConvertToCachedQuery(publicQuery);

            // These per-dialog values are stripped from the cached copy so they do not split the
            // cache. They are also left out of the equality check. They are still applied later,
            // in GetDisplayableEntities, from the public query.
            cachedQuery.SelectedKeys = null;
            cachedQuery.AffectedFarmGroupIds = null;
            cachedQuery.ShowFilter = false;

            return cachedQuery;
        }

        /// <summary>
        /// Gets the collection of displayable entities for a specified collection of entities and parameters.
        /// </summary>
        /// <param name="values">A collection of entities.</param>
        /// <param name="parameters">A parameter.</param>
        /// <returns>A collection of displayable entities.</returns>
        [SuppressMessage("Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
        protected override IEnumerable<LookupFarmGroup> GetDisplayableEntities(IEnumerable<LookupFarmGroup> values, LookupFarmGroupFilter parameters)
        {
            List<LookupFarmGroup> visibleFarmGroups = new List<LookupFarmGroup>();

            if (values != null)
            {
                // Add only distinct values.
                foreach (LookupFarmGroup farmGroup in values)
                {
                    // Deduplication is by Id and keeps the first occurrence.
                    if (!visibleFarmGroups.Exists(item => item.Id == farmGroup.Id))
                    {
                        visibleFarmGroups.Add(farmGroup);
                    }
                }
                if (parameters.FarmGroupIds != null)
                {
                    // A null FarmGroupIds means no restriction; an empty list removes every group.
                    visibleFarmGroups.RemoveAll(item => !parameters.FarmGroupIds.Contains(item.Id));
                }

                if (parameters.AffectedFarmGroupIds != null)
                {
                    // Groups already affected are excluded from the choices.
                    visibleFarmGroups.RemoveAll(item => parameters.AffectedFarmGroupIds.Contains(item.Id));
                }

                if (parameters.SelectedKeys != null)
                {
                    // Remove all selected items.
                    parameters.SelectedKeys.RemoveWhere(farmGroupId => visibleFarmGroups.Exists(farmGroup => farmGroup.Id == farmGroupId));
                    // SelectedKeys is mutated in place. Keys already visible are dropped, and the
                    // remaining selected entities are appended from the unfiltered values. So a
                    // selection survives the FarmGroupIds and AffectedFarmGroupIds filters.
                    // Example: visible {A,B} and SelectedKeys {B,C} leave SelectedKeys as {C}, and
                    // C is added to the list.
                    visibleFarmGroups.AddRange(values.Where(farmGroup => parameters.SelectedKeys.Contains(farmGroup.Id)));
                }
            }

            // Null values yield an empty sequence, sorted by Name like the rest.
            return visibleFarmGroups.OrderBy(item => item.Name);
        }
	}
}

#pragma warning restore 0105
