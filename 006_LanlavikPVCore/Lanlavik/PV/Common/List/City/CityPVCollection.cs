/*
 * A List of CityPV, built empty or copied from a sequence of cities.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.City
{
    /// <summary>A list of CityPV.</summary>
    public class CityPVCollection : List<CityPV>
    {
        public CityPVCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public CityPVCollection(IEnumerable<CityPV> items)
            : base(items)
        {
        }
    }
}
