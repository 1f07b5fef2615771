using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// The answer of the specification web service to a diagnosis.
    /// </summary>
    public class SpecificationDiagnosisResult
    {
        /// <summary>HTTP-like status of the answer: 201 when the diagnoses were created.</summary>
        public int Code { get; set; }

        /// <summary>The results, plot by plot.</summary>
        public List<SpecificationDiagnosisResultPlot> Data { get; set; }
    }
}
