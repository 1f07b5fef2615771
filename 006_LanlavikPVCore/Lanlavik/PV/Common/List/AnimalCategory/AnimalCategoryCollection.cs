/*
 * A List of AnimalCategory, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    /// <summary>A list of AnimalCategory.</summary>
    public class AnimalCategoryCollection : List<AnimalCategory>
    {
        public AnimalCategoryCollection()
        {
        }

        /// <summary>
        /// Copies items in order; null input throws.
        /// </summary>
        public AnimalCategoryCollection(IEnumerable<AnimalCategory> items)
            : base(items)
        {
        }
    }
}
