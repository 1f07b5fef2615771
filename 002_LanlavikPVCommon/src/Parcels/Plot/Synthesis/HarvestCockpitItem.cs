using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>A line of the harvest cockpit: a harvest of a year, its unit, the surface worked, its stock and price.</summary>
    public class HarvestCockpitItem
    {
        public Guid HarvestId { get; set; }

        public string HarvestName { get; set; }

        public HarvestCockpitItemPriceDetail Price { get; set; }

        public HarvestCockpitItemStockDetail Stock { get; set; }

        public decimal TotalWorkedSurface { get; set; }

        public Guid UnitId { get; set; }

        public int YearId { get; set; }
    }
}
