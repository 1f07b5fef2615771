using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>The intervals a numeric variable is drawn by (PV.NumericLegend): its bounds, increment and unit, for the domain or a third.</summary>
    public class NumericLegendSettings
    {
        public Guid Id { get; set; }

        public Guid VariableId { get; set; }

        public Guid? ThirdId { get; set; }

        public Guid UnitId { get; set; }

        public decimal Min { get; set; }

        public decimal Max { get; set; }

        public decimal Increment { get; set; }

        public List<NumericLegendInterval> Intervals { get; set; }
    }
}
