using System;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    /// <summary>A support (plot) an other credit or cost is spread on, with its surface.</summary>
    public class OtherCreditCostSupport
    {
        public Guid Id { get; set; }

        public decimal Surface { get; set; }

        public Guid PlotId { get; set; }
    }
}
