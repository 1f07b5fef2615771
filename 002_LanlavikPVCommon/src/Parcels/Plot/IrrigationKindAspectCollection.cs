/*
 * A named List of IrrigationKindAspect; the second constructor copies the given items and throws
 * on null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class IrrigationKindAspectCollection : List<IrrigationKindAspect>
    {
        public IrrigationKindAspectCollection()
        {
        }

        public IrrigationKindAspectCollection(IEnumerable<IrrigationKindAspect> items)
            : base(items)
        {
        }
    }
}
