/*
 * A named List of FarmingKindAspect with no added behaviour; the second constructor copies the
 * items and throws on null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    public class FarmingKindAspectCollection : List<FarmingKindAspect>
    {
        public FarmingKindAspectCollection()
        {
        }

        public FarmingKindAspectCollection(IEnumerable<FarmingKindAspect> items)
            : base(items)
        {
        }
    }
}
