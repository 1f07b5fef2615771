using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// The results of the specification web service for one plot: one a specification of the plot.
    /// </summary>
    public class SpecificationDiagnosisResultPlot
    {
        public Guid PlotId { get; set; }

        public List<SpecificationDiagnosisResultSpecification> Specifications { get; set; }
    }
}
