using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Diagnosis
{
    /// <summary>The outcome of a specification diagnosis: how the call went and, by plot, the page of the diagnosis of
    /// each of its specifications.</summary>
    public class SpecificationDiagnosisManagerResult
    {
        public SpecificationAPIResult APIResult { get; set; }

        public Dictionary<Guid, List<SpecificationDiagnosisManagerResultUrl>> PlotResults { get; set; }
    }
}
