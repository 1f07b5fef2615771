/*
 * A named List of Islet; the second constructor copies the given islets and throws on null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    public class IsletCollection : List<Islet>
    {
        public IsletCollection()
        {
        }

        public IsletCollection(IEnumerable<Islet> islets)
            : base(islets)
        {
        }
    }
}
