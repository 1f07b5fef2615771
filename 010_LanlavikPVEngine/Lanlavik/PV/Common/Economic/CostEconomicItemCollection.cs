using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Economic
{
    /// <summary>The costs of an action, one per kind.</summary>
    public class CostEconomicItemCollection : List<CostEconomicItem>
    {
        public CostEconomicItemCollection()
        {
        }

        public CostEconomicItemCollection(IEnumerable<CostEconomicItem> items) : base(items)
        {
        }

        /// <summary>
        /// The costs of <paramref name="costs"/> less those of the same kind in <paramref name="removed"/> (the support's
        /// costs without the action's share): one item a kind of the first collection, the kinds of the second only are
        /// left out.
        /// </summary>
        public static CostEconomicItemCollection Subtract(CostEconomicItemCollection costs, CostEconomicItemCollection removed)
        {
            var result = new CostEconomicItemCollection();
            if (costs == null)
            {
                return result;
            }
            foreach (CostEconomicItem item in costs)
            {
                decimal removedValue = removed == null ? 0m : removed.Where(r => r.Kind == item.Kind).Sum(r => r.Value);
                result.Add(new CostEconomicItem
                {
                    EconomicItemId = item.EconomicItemId,
                    Kind = item.Kind,
                    Value = item.Value - removedValue,
                    Details = item.Details,
                    Order = item.Order
                });
            }
            return result;
        }
    }
}
