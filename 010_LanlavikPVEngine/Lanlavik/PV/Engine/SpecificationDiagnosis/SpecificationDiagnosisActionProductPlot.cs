using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>The dose of a product of an action on one plot.</summary>
    public class SpecificationDiagnosisActionProductPlot
    {
        public Guid ActionId { get; set; }

        public Guid SupplyId { get; set; }

        public Guid Id { get; set; }

        public decimal Dose { get; set; }
    }
}
