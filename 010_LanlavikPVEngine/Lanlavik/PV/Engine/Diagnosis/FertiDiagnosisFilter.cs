using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Engine.Diagnosis
{
    /// <summary>What a ferti diagnosis runs on: the plots of the filter and the statuses of the actions whose doses count.</summary>
    public class FertiDiagnosisFilter : DiagnosisFilter
    {
        public ActionStatuses ActionStatus { get; set; }

        /// <summary>Only the Farmstar diagnosis runs (irrigation advice), not the organic fertilizing one.</summary>
        public bool FarmstarDiagnosisOnly { get; set; }
    }
}
