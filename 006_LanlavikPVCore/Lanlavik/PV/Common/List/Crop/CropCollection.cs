/*
 * A List of Crop, built empty or copied from a sequence of crops.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>A list of Crop.</summary>
    public class CropCollection : List<Crop>
    {
        public CropCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public CropCollection(IEnumerable<Crop> items)
            : base(items)
        {
        }
    }
}
