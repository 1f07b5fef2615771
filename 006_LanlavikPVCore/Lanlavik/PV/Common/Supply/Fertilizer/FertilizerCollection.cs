/*
 * A List<Fertilizer> with an empty constructor and a copying one, and nothing more.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    public class FertilizerCollection : List<Fertilizer>
    {
        public FertilizerCollection()
        {
        }

        public FertilizerCollection(IEnumerable<Fertilizer> fertilizers)
        : base(fertilizers)
        {
        }
    }
}
