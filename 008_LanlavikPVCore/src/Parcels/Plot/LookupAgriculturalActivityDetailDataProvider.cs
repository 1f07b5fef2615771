/*
 * Supplies the agricultural activity detail lookup entries by loading them from the parcels
 * service. The query cache is kept at session scope. The entries are returned ordered by Name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// LookupAgriculturalActivityDetail Data Provider
    /// </summary>
    public class LookupAgriculturalActivityDetailDataProvider :
                            Common.DataProvider.QueryPVDataProviderBase<LookupAgriculturalActivityDetailDataProvider,
                                                                        short,
                                                                        LookupAgriculturalActivityDetail,
                                                                        LookupAgriculturalActivityDetailFilter>
    {
        /// <summary>
        /// The static constructor wires the cache description once for the type, before any
        /// instance loads data.
        /// </summary>
        static LookupAgriculturalActivityDetailDataProvider()
        {
            Description.QueryCacheDescription =
                new QueryCacheDescription<short, LookupAgriculturalActivityDetail, LookupAgriculturalActivityDetailFilter>(ComponentModel.ObjectScope.Session);

            // The handler below reports any two filters as equal, so the cache does not tell
            // filter values apart for this lookup.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        #region Privates Methods
        private static bool QueryCacheDescription_AreEqualsEvent(LookupAgriculturalActivityDetailFilter publicQuery,
                                                                 LookupAgriculturalActivityDetailFilter cachedQuery)
        {

            return true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Method called by the base for the queries
        /// </summary>
        /// <param name="query">personal query</param>
        /// <param name="businessResult">business result</param>
        /// <returns>Data Result</returns>
        protected override IEnumerable<LookupAgriculturalActivityDetail> LoadData(LookupAgriculturalActivityDetailFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The filter passed in is not read: the service call takes no arguments and returns
            // every activity detail.
            var businessResultTemp = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadAgriculturalActivityDetails();


            // Messages from the service call are copied into the fresh result handed back to the
            // caller, while the entries themselves come from Value.
            businessResult.Merge(businessResultTemp);

            return businessResultTemp.Value;

        }
        #endregion

        /// <summary>
        /// Get only displayable values
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="parameters">parameters</param>
        /// <returns>Enumerable units</returns>
        protected override IEnumerable<LookupAgriculturalActivityDetail> GetDisplayableEntities(IEnumerable<LookupAgriculturalActivityDetail> values, LookupAgriculturalActivityDetailFilter parameters)
        {
            // No entry is removed here; the values are only sorted alphabetically by Name for
            // display.
            return values.OrderBy(x => (x.Name));
        }

    }
}
