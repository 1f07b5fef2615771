/*
 * A plain list of the spatial reference systems a lookup returns, built empty or from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.SRS
{
    /// <summary>Spatial reference systems listed by a lookup.</summary>
    public class LookupSrsCollection : List<LookupSrs>
    {
        public LookupSrsCollection()
        {
        }

        /// <summary>
        /// Copies the items in their order; a null sequence throws ArgumentNullException from
        /// List's constructor.
        /// </summary>
        public LookupSrsCollection(IEnumerable<LookupSrs> items)
            : base(items)
        {
        }
    }
}
