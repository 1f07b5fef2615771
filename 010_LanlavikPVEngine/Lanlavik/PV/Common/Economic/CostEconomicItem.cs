using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic
{
    /// <summary>The cost of one kind (operation, equipment, farm labour, supplies) of an action, with its economic item, the items it is made of and its rank in the cost graph.</summary>
    public class CostEconomicItem
    {
        public Guid EconomicItemId { get; set; }

        public CalculatedEconomicKind Kind { get; set; }

        public decimal Value { get; set; }

        /// <summary>The items the cost is made of (equipments, farm labourers, supplies), with their shares.</summary>
        public List<CostDetail> Details { get; set; }

        /// <summary>Rank of the kind in the action cost graph (supplies first).</summary>
        public int Order { get; set; }
    }
}
