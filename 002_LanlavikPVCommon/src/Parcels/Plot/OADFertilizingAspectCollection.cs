/*
 * A named List of OADFertilizingAspect with no added behaviour; the second constructor copies the
 * items and throws on null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class OADFertilizingAspectCollection : List<OADFertilizingAspect>
    {
        public OADFertilizingAspectCollection()
        {
        }

        public OADFertilizingAspectCollection(IEnumerable<OADFertilizingAspect> items)
            : base(items)
        {
        }
    }
}
