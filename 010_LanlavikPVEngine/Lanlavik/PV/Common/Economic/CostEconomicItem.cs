using System;

namespace Lanlavik.PV.Common.Economic
{
    /// <summary>The cost of one kind (operation, equipment, farm labour, supplies) of an action, with its economic item.</summary>
    public class CostEconomicItem
    {
        public Guid EconomicItemId { get; set; }

        public CalculatedEconomicKind Kind { get; set; }

        public decimal Value { get; set; }
    }
}
