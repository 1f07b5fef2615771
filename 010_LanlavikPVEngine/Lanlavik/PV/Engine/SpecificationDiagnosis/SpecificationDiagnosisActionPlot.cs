using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>A plot an action of the specification diagnosis covers, with its growth stage and surface.</summary>
    public class SpecificationDiagnosisActionPlot
    {
        public Guid ActionId { get; set; }

        public Guid Id { get; set; }

        public string StageCode { get; set; }

        public decimal Surface { get; set; }
    }
}
