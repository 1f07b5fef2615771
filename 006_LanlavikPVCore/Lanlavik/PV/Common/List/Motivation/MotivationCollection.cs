/*
 * A List of Motivation, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Motivation
{
    /// <summary>A list of Motivation.</summary>
    public class MotivationCollection : List<Motivation>
    {
        public MotivationCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public MotivationCollection(IEnumerable<Motivation> items)
            : base(items)
        {
        }
    }
}
