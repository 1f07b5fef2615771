using System;

namespace Lanlavik.PV.Common.Analysis
{
    /// <summary>Reference data of an analysed element: its name, default unit and the range a value must fall in.</summary>
    public class AnalysisData
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Guid DefaultUnitId { get; set; }

        public decimal MinValue { get; set; }

        public decimal MaxValue { get; set; }
    }
}
