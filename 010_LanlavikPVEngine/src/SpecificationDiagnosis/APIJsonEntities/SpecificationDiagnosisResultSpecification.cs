using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// The result of one specification on one plot: the id of its detailed results (none when it was not diagnosed)
    /// and the controls made.
    /// </summary>
    public class SpecificationDiagnosisResultSpecification
    {
        /// <summary>Code of the specification.</summary>
        public string Code { get; set; }

        /// <summary>Id of the detailed results, shown at result/details/{ResultsId} of the service.</summary>
        public string ResultsId { get; set; }

        public List<SpecificationDiagnosisResultControl> Controls { get; set; }
    }
}
