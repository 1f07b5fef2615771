/*
 * Supplies the residues lookup, filtered by the user's rights. Its query cache treats any two
 * filters as equal, so the first loaded result is reused for every filter. Loading ignores the
 * filter and fetches all residues from the parcels service. Display filtering hides residues tied
 * to right 303 when the user lacks that function, except residues already selected.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
    using global::Lanlavik.Data;
    using global::Lanlavik.PV.Common.DataProvider;
    using global::Lanlavik.PV.Common.Parcels.Plot;
    using global::Lanlavik.PV.Core.Parcels;
    using global::Lanlavik.Rights;
    using global::Lanlavik.ServiceModel;
    using global::Lanlavik.Windows.Rights;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;
    using System.Collections.Generic;
    using System.Linq;

    public class LookupResiduesDataProvider : QueryPVDataProviderBase<LookupResiduesDataProvider, int, LookupResidues, LookupResiduesFilter>
    {
        #region Constructors

        static LookupResiduesDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupResidues, LookupResiduesFilter>(ComponentModel.ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupResiduesFilter>(QueryCacheDescription_AreEqualsEvent);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Always true, so the cache never tells filters apart.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupResiduesFilter publicQuery, LookupResiduesFilter cachedQuery)
        {
            return true;
        }

        protected override IEnumerable<LookupResidues> LoadData(LookupResiduesFilter query, out BusinessResult businessResult)
        {
            // The query is not passed on; the service returns the full residue list.
            return ServiceProviderHelper<ILoadParcelsService>.Instance.LoadResidues(out businessResult);
        }

        protected override IEnumerable<LookupResidues> GetDisplayableEntities(IEnumerable<LookupResidues> values, LookupResiduesFilter parameters)
        {
            int siexRightId = 303;

            Function siexFunction = FunctionManager.Instance.GetFunction(siexRightId.ToString());
            // A missing function is treated the same as RightType.None.
            if (siexFunction == null || siexFunction.RightType == RightType.None)
            {
                // Residues linked to right 303 stay visible only if already in SelectedKeys, so an
                // existing selection is not dropped.
                values = values.Where(item => (item.FunctionalRightId != siexRightId) || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id)));
            }

            return values;
        }

        #endregion Methods
    }
}
