/*
 * A List of Naming, built empty or copied from a sequence of namings.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Naming
{
    /// <summary>A list of Naming.</summary>
    public class NamingCollection : List<Naming>
    {
        public NamingCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public NamingCollection(IEnumerable<Naming> items)
            : base(items)
        {
        }
    }
}
