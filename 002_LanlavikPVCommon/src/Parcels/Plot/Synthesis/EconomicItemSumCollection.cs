using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The economic item sums of the plot synthesis.</summary>
    public class EconomicItemSumCollection : List<EconomicItemSum>
    {
        public EconomicItemSumCollection()
        {
        }

        public EconomicItemSumCollection(IEnumerable<EconomicItemSum> items)
            : base(items)
        {
        }
    }
}
