using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// LookupActiveSubstanceDataProvider object.
    /// </summary>
    public class LookupActiveSubstanceDataProvider : QueryPVDataProviderBase<LookupActiveSubstanceDataProvider, System.Guid, Common.Supply.ActiveSubstance.LookupActiveSubstance, Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter>
    {
        /// <summary>
        /// Registers a Main-scope query cache for this provider and hooks a custom equality test,
        /// so the cache decides when two filters count as the same query instead of relying on
        /// default equality.
        /// </summary>
        static LookupActiveSubstanceDataProvider()
        {
            // Query cache description initialization
            // with scope kind Main
            Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, Common.Supply.ActiveSubstance.LookupActiveSubstance, Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter>(Lanlavik.ComponentModel.ObjectScope.Main);
            //
            // If the complexity of the request does not make it possible to determine the equality of two queries,
            // you must define a method of comparison of queries its.
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter>(QueryCacheDescription_AreEqualsEvent);
        }

        #region DataProvider
        /// <summary>
        /// Loads the entities.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>Values.</returns>
        protected override IEnumerable<Common.Supply.ActiveSubstance.LookupActiveSubstance> LoadData(Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter query, out BusinessResult businessResult)
        {
            // A fresh result is always returned, even when the service call adds no messages, so
            // callers can inspect it without a null check.
            businessResult = new BusinessResult();
            BusinessResult<LookupActiveSubstanceCollection> businessResultData = null;
            // Load Data
            businessResultData = ServiceProviderHelper<ILoadSupplyService>.Instance.LoadActiveSubstances(query);
            // Merging copies the service's errors and messages into the out result; the value is
            // returned below whether or not the call succeeded.
            businessResult.Merge(businessResultData);
            return businessResultData.Value;
        }
        #endregion

        /// <summary>
        /// Gets the displayable entities user, system and referential wathever LookupType.
        /// rejects selected items already removed but which have already been chosen elsewhere.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>result values</returns>
        protected override IEnumerable<Common.Supply.ActiveSubstance.LookupActiveSubstance> GetDisplayableEntities(IEnumerable<Common.Supply.ActiveSubstance.LookupActiveSubstance> values, Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter parameters)
        {
            // Copies the input into a new list so later filtering and the AddRange below never
            // change the caller's sequence.
            List<Common.Supply.ActiveSubstance.LookupActiveSubstance> result = new List<Common.Supply.ActiveSubstance.LookupActiveSubstance>(values);
            // Keeps only items whose DataKind is among the requested flags; for example, a filter
            // of User|Referential keeps both kinds and drops any others.
            result = result.Where(item => parameters.DataKinds.HasFlag(item.DataKind)).ToList();

            // Filter to exclude the current Active Substance List
            if (parameters.AffectedActiveSubstanceIds != null)
            {
                // Hides substances already assigned elsewhere, so the same substance cannot be
                // picked twice.
                result = result.Where(item => !parameters.AffectedActiveSubstanceIds.Contains(item.Id)).ToList();
            }

            // Selected keys are added back after filtering, so a current selection still shows and
            // stays bound even when its kind or assignment would hide it.
            if (parameters.SelectedKeys != null)
            {
                foreach (System.Guid selectedKey in parameters.SelectedKeys)
                {
                    // On vérifie avec un FirstOrDefault, sinon on tomberait sur
                    // l'exception "La séquence contient plusieurs éléments correspondants"
                    if (result.FirstOrDefault(item => item.Id == selectedKey) == null)
                    {
                        // Takes from the unfiltered values, since the selected item may have been
                        // removed above; a key with no match in values adds nothing.
                        result.AddRange(values.Where(item => item.Id == selectedKey));
                    }
                }
            }
            // Sorted by DataKind first, so items of one kind are grouped and then alphabetical by
            // name.
            return result.OrderBy(item => item.DataKind).ThenBy(item => item.Name);
        }

        /// <summary>
        /// Gets the entity by query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="cachedEntities">The cached entities.</param>
        /// <returns>
        /// entity cached
        /// </returns>
        protected override Common.Supply.ActiveSubstance.LookupActiveSubstance GetEntityByQuery(Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter query, IEnumerable<Common.Supply.ActiveSubstance.LookupActiveSubstance> cachedEntities)
        {
            // This case concerns the third-party custom text change in the current value
            // In this case, we return the item corresponding to this third-party instead of
            // calling a operation in the service.
            if (query.LoadingLevel == LoadingLevel.Id && query.FilterValue != null)
            {
                // Answers an Id-level request carrying text from the cache by exact name match; a
                // miss returns null, and the service is then queried.
                return cachedEntities.FirstOrDefault(item => item.Name == query.FilterValue);
            }

            // Otherwise, the method returns null and service operation are called.
            // Return null if no value in the cache corresponds query.
            return null;
        }

        /// <summary>
        /// Handles the AreEqualsEvent event of the QueryCacheDescription control.
        /// </summary>
        /// <param name="publicQuery">The public query.</param>
        /// <param name="cachedQuery">The cached query.</param>
        /// <returns>
        /// true if is equal
        /// </returns>
        private static bool QueryCacheDescription_AreEqualsEvent(Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter publicQuery, Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter cachedQuery)
        {
            // Passes the comparison to the base implementation; this static wrapper exists because
            // the static constructor needs a delegate to subscribe.
            return QueryPVDataProviderBase<LookupActiveSubstanceDataProvider, System.Guid, Common.Supply.ActiveSubstance.LookupActiveSubstance, Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter>.AreEqualsEvent(publicQuery, cachedQuery);
        }

        /// <summary>
        /// Converts to cached query.
        /// </summary>
        /// <param name="publicQuery">The public query.</param>
        /// <returns>
        /// cached query  (clone to keep the copy not "data binded" to the UI)
        /// </returns>
        protected override Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter ConvertToCachedQuery(Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter publicQuery)
        {
            // Deep copy, so the cached filter stays independent of the UI-bound original and later
            // edits to it do not change the cache key.
            Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter result = publicQuery.DeepCopy();
            // In the case of the first seizure (third-party setting with a text),
            // if the length of the text is greater than or equal to "FilterValueMinLength",
            // the query to be made is that of retrieving at the beginning only "FilterValueMinLength" characters.
            if (result.LoadingLevel == LoadingLevel.Text && result.FilterValue.Length >= result.FilterValueMinLength)
            {
                result.FilterValue = result.FilterValue.Substring(0, (int)result.FilterValueMinLength);
            }

            return result;
        }
    }
}
