using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>An action sent to the specification diagnosis service: its dates (ISO 8601 text), year, kind, operation and worked surface, with its products and plots.</summary>
    public class SpecificationDiagnosisAction
    {
        public Guid ActionId { get; set; }

        public string Date { get; set; }

        public string StartingDateTime { get; set; }

        public string EndingDateTime { get; set; }

        public string HarvestYear { get; set; }

        public int InterventionType { get; set; }

        public string OperationType { get; set; }

        public decimal WorkedSurface { get; set; }

        public List<SpecificationDiagnosisActionProduct> Products { get; set; }

        public List<SpecificationDiagnosisActionPlot> Plots { get; set; }
    }
}
