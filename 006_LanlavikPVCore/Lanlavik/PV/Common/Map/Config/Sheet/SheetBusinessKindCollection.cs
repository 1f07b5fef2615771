/*
 * A List of SheetBusinessKind, built empty or copied from a sequence of them.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Business kinds of sheets.</summary>
    public class SheetBusinessKindCollection : List<SheetBusinessKind>
    {
        public SheetBusinessKindCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public SheetBusinessKindCollection(IEnumerable<SheetBusinessKind> items)
            : base(items)
        {
        }
    }
}
