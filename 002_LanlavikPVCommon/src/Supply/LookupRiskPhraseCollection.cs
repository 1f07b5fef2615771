/*
 * A List of LookupRiskPhrase that starts empty or is filled from a given sequence, in its order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    public class LookupRiskPhraseCollection : List<LookupRiskPhrase>
    {
        public LookupRiskPhraseCollection()
        {
        }

        public LookupRiskPhraseCollection(IEnumerable<LookupRiskPhrase> items)
            : base(items)
        {
        }
    }
}
