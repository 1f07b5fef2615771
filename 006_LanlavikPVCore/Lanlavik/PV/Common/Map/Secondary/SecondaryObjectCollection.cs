/*
 * A List<SecondaryObject> that adds nothing except an empty constructor and one that copies a
 * given sequence in order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Secondary
{
    /// <summary>A list of SecondaryObject.</summary>
    public class SecondaryObjectCollection : List<SecondaryObject>
    {
        public SecondaryObjectCollection()
        {
        }

        public SecondaryObjectCollection(IEnumerable<SecondaryObject> items)
            : base(items)
        {
        }
    }
}
