/*
 * A list of SIE items that can start empty or as a copy of a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.SIE
{
    public class SIECollection : List<SIE>
    {
        public SIECollection()
        {
        }

        public SIECollection(IEnumerable<SIE> sies)
            : base(sies)
        {
        }
    }
}
