/*
 * A List of ObjectBusinessKind, built empty or copied from a sequence of them.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>A list of ObjectBusinessKind.</summary>
    public class ObjectBusinessKindCollection : List<ObjectBusinessKind>
    {
        public ObjectBusinessKindCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public ObjectBusinessKindCollection(IEnumerable<ObjectBusinessKind> items)
            : base(items)
        {
        }
    }
}
