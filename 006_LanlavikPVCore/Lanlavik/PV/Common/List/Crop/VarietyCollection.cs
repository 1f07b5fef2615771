/*
 * A List of Variety, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class VarietyCollection : List<Variety>
    {
        public VarietyCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public VarietyCollection(IEnumerable<Variety> items)
            : base(items)
        {
        }
    }
}
