using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>A product an action of the specification diagnosis uses: its kind, code, name and unit, its element contents, application mode, target and fertilizer type, with its doses per plot.</summary>
    public class SpecificationDiagnosisActionProduct
    {
        public Guid Id { get; set; }

        public Guid ActionId { get; set; }

        public int SupplyCategoryId { get; set; }

        public int SupplyKindId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Unit { get; set; }

        public decimal N { get; set; }

        public decimal P { get; set; }

        public decimal Mg { get; set; }

        public decimal Ca { get; set; }

        public decimal S { get; set; }

        public decimal Cu { get; set; }

        public string ApplicationMode { get; set; }

        public string TargetCode { get; set; }

        public string FertilizerTypeCode { get; set; }

        public List<SpecificationDiagnosisActionProductPlot> Plots { get; set; }
    }
}
