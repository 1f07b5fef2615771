using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>A specification (quality scheme) a plot is under, by code.</summary>
    public class SpecificationDiagnosisPlotSpecification
    {
        public Guid PlotId { get; set; }

        public string Code { get; set; }
    }
}
