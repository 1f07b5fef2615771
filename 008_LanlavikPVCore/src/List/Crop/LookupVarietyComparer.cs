using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Orders variety lookups: the varieties used first (their IsUsed, which the provider sets before sorting), then the
    /// referential varieties first when asked (no filter text typed), then the names starting with the filter text, then
    /// by name.
    /// </summary>
    public class LookupVarietyComparer : IComparer<LookupVariety>
    {
        #region Fields

        private readonly StringWithoutDiacriticsSearch _search;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupVarietyComparer"/> class.
        /// </summary>
        public LookupVarietyComparer()
        {
            // The filter match ignores case and diacritics, unlike the ordinal tie-break.
            _search = new StringWithoutDiacriticsSearch
            {
                IgnoreCase = true
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Text typed in the lookup: the names that start with it come first.
        /// </summary>
        public string FilterValue
        {
            get { return _search.Search; }
            set { _search.Search = value; }
        }

        /// <summary>
        /// Whether the referential varieties come before the user's ones.
        /// </summary>
        public bool ReferentialFirst { get; set; }

        #endregion

        #region Methods

        public int Compare(LookupVariety x, LookupVariety y)
        {
            int result = y.IsUsed - x.IsUsed;
            if (result != 0)
            {
                return result;
            }
            if (ReferentialFirst)
            {
                result = y.IsReferential - x.IsReferential;
                if (result != 0)
                {
                    return result;
                }
            }
            if (FilterValue != null)
            {
                result = LookupComparerHelper.CompareFilterValueStartFirst(_search, x.Name, y.Name);
                if (result != 0)
                {
                    return result;
                }
            }
            return string.CompareOrdinal(x.Name, y.Name);
        }

        #endregion
    }
}
