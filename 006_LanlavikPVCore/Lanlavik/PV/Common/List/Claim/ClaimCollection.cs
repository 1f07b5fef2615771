/*
 * A List of Claim, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Claim
{
    /// <summary>A list of Claim.</summary>
    public class ClaimCollection : List<Claim>
    {
        public ClaimCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public ClaimCollection(IEnumerable<Claim> items)
            : base(items)
        {
        }
    }
}
