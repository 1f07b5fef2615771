/*
 * A List of LookupSafetyPhrase that starts empty or is filled from a given sequence, in its order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    public class LookupSafetyPhraseCollection : List<LookupSafetyPhrase>
    {
        public LookupSafetyPhraseCollection()
        {
        }

        public LookupSafetyPhraseCollection(IEnumerable<LookupSafetyPhrase> items)
            : base(items)
        {
        }
    }
}
