/*
 * A named List of AdviceModeAspect; the second constructor copies the given items and throws on
 * null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class AdviceModeAspectCollection : List<AdviceModeAspect>
    {
        public AdviceModeAspectCollection()
        {
        }

        public AdviceModeAspectCollection(IEnumerable<AdviceModeAspect> items)
            : base(items)
        {
        }
    }
}
