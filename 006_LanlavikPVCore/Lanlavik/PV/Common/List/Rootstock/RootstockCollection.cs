/*
 * A List of Rootstock, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Rootstock
{
    /// <summary>A list of Rootstock.</summary>
    public class RootstockCollection : List<Rootstock>
    {
        public RootstockCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public RootstockCollection(IEnumerable<Rootstock> items)
            : base(items)
        {
        }
    }
}
