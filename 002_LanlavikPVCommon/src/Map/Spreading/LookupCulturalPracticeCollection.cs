/*
 * A list of LookupCulturalPractice items that can start empty or as a copy of another sequence;
 * passing null to the copying constructor throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Cultural practices listed by a lookup.</summary>
    public class LookupCulturalPracticeCollection : List<LookupCulturalPractice>
    {
        public LookupCulturalPracticeCollection()
        {
        }

        public LookupCulturalPracticeCollection(IEnumerable<LookupCulturalPractice> items)
            : base(items)
        {
        }
    }
}
