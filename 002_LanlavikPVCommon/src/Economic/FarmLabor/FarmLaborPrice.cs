/*
 * Groups the price lines of one farm labor, keyed by third and economic item, with display names
 * for the labor, its kind and its optional farm group.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.FarmLabor
{
    /// <summary>The prices of a farm labor (a third) over periods.</summary>
    public class FarmLaborPrice
    {
        public Guid ThirdId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public Guid EconomicItemId { get; set; }

        public string FarmLaborName { get; set; }

        public string FarmLaborFirstName { get; set; }

        public string FarmLaborKindName { get; set; }

        public string FarmGroupName { get; set; }

        /// <summary>
        /// Starts empty, so lines can be added without a null check.
        /// </summary>
        public List<ItemFarmLaborPrice> FarmLaborPrices { get; set; } = new List<ItemFarmLaborPrice>();
    }
}
