using System;

namespace Lanlavik.PV.Common.Economic.Action
{
    /// <summary>A plot an action is made on, with what the action cost graph shows of its harvest: surface, yields, harvested quantity and its unit.</summary>
    public class Plot
    {
        public Guid Id { get; set; }

        public Guid SupportId { get; set; }

        public decimal Surface { get; set; }

        public decimal? RealizedYield { get; set; }

        public Guid? RealizedYieldUnitId { get; set; }

        public Guid? YieldUnitId { get; set; }

        public decimal? ObjectiveYield { get; set; }

        public decimal? HarvestQuantity { get; set; }

        public Guid? CropId { get; set; }

        /// <summary>The harvests of the plot are in units of different kinds (their quantities do not add up).</summary>
        public bool IsDifferentUnitKindCode { get; set; }

        public string UnitKindCode { get; set; }

        public int? RealVineFeetNumber { get; set; }
    }
}
