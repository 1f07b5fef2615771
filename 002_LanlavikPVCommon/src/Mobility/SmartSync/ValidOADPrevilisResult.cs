using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Validity of the forecast decision tool of a farm: the errors found per plot and for the farm.</summary>
    public class ValidOADPrevilisResult
    {
        public bool IsValid { get; set; }

        public List<ValidOADPrevilisPlotError> DiagnosisPlotErrors { get; set; }

        public HashSet<string> DiagnosisFarmErrors { get; set; }
    }
}
