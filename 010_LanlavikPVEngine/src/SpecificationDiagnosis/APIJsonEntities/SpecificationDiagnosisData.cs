using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// The farms, plots and actions sent to the specification web service to be diagnosed.
    /// </summary>
    public class SpecificationDiagnosisData
    {
        /// <summary>What the whole request shares: the application version and how the diagnosis was started.</summary>
        public SpecificationDiagnosisGlobal Global { get; set; }

        /// <summary>The plots diagnosed, their secondary and previous undersown plots and their history.</summary>
        public List<SpecificationDiagnosisPlot> Plots { get; set; }

        public List<SpecificationDiagnosisFarm> Farms { get; set; }

        public List<SpecificationDiagnosisAction> Actions { get; set; }
    }
}
