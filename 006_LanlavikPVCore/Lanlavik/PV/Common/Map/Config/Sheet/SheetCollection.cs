/*
 * A List of Sheet, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Sheets of the map.</summary>
    public class SheetCollection : List<Sheet>
    {
        public SheetCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public SheetCollection(IEnumerable<Sheet> items)
            : base(items)
        {
        }
    }
}
