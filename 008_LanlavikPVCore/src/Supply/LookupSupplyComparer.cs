using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Orders supply lookups: referential supplies first when asked (no filter text typed), then the names starting
    /// with the filter text, then by name, and seeds of one name by the name of their variety's botanical species.
    /// </summary>
    public class LookupSupplyComparer : IComparer<LookupSupply>
    {
        #region Fields

        private readonly StringWithoutDiacriticsSearch _search;

        private readonly Func<Guid, string> _botanicalSpeciesNameOfVariety;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupSupplyComparer"/> class.
        /// </summary>
        /// <param name="botanicalSpeciesNameOfVariety">Gives the botanical species name of a seed's variety (null when unknown)</param>
        public LookupSupplyComparer(Func<Guid, string> botanicalSpeciesNameOfVariety)
        {
            _botanicalSpeciesNameOfVariety = botanicalSpeciesNameOfVariety;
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
        /// Whether the referential supplies come before the user's ones.
        /// </summary>
        public bool ReferentialFirst { get; set; }

        #endregion

        #region Methods

        public int Compare(LookupSupply x, LookupSupply y)
        {
            int result;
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
            result = string.CompareOrdinal(x.Name, y.Name);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(GetBotanicalSpeciesName(x), GetBotanicalSpeciesName(y));
        }

        private string GetBotanicalSpeciesName(LookupSupply supply)
        {
            if (!supply.SeedVarietyId.HasValue || _botanicalSpeciesNameOfVariety == null)
            {
                return null;
            }
            return _botanicalSpeciesNameOfVariety(supply.SeedVarietyId.Value);
        }

        #endregion
    }
}
