/*
 * Orders plot lookup entries by name. When a filter value is set, the helper first ranks names
 * against it, using a search that ignores case and diacritics. Names it ranks equally fall back to
 * ordinal comparison.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class LookupPlotComparer : IComparer<LookupPlot>
    {
        #region Constructors
        public LookupPlotComparer()
        {
            // The search object holds the filter text and is shared by every Compare call, so
            // changing FilterValue changes the ordering of later sorts.
            _search = new StringWithoutDiacriticsSearch();
            _search.IgnoreCase = true;
        }
        #endregion Constructors

        #region Properties
        private readonly StringWithoutDiacriticsSearch _search;
        public String FilterValue
        {
            get { return _search.Search; }
            set { _search.Search = value; }
        }

        #endregion Properties

        #region Methods

        public int Compare(LookupPlot x, LookupPlot y)
        {
            Int32 result;
            if (FilterValue != null)
            {
                result = LookupComparerHelper.CompareFilterValueStartFirst(_search, x.Name, y.Name);
                if (result != 0) return result;
            }
            // The ordinal comparison is case- and culture-sensitive by code point, so "Zeta" sorts
            // before "alpha".
            result = String.CompareOrdinal(x.Name, y.Name);
            return result;
        }

        #endregion Methods
    }
}
