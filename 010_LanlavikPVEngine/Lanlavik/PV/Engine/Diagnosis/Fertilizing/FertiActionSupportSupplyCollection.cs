/*
 * Holds FertiActionSupportSupply items as a plain List; the second constructor copies the given
 * sequence in order and throws on null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    public class FertiActionSupportSupplyCollection : List<FertiActionSupportSupply>
    {
        public FertiActionSupportSupplyCollection()
        {
        }

        public FertiActionSupportSupplyCollection(IEnumerable<FertiActionSupportSupply> items)
            : base(items)
        {
        }
    }
}
