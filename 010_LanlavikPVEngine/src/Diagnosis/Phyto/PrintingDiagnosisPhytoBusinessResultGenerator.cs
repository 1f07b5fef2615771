/*
 * A phyto diagnosis result generator for printing that keeps its base class behaviour but
 * suppresses the minimal dose entry.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Action = Lanlavik.PV.Common.Action.Action;

namespace Lanlavik.PV.Engine.Diagnosis.Phyto
{
    public class PrintingDiagnosisPhytoBusinessResultGenerator : PhytoDiagnosisBusinessResultGeneratorBase
    {
        #region Constructors

        public PrintingDiagnosisPhytoBusinessResultGenerator(BusinessResult br) : base(br)
        {
        }

        #endregion


        #region AddActionDiagnosisMinimalDoseBusinessResult

        /// <summary>
        /// This empty override adds no entry to the BusinessResult for a minimal dose finding.
        /// </summary>
        protected override void CreateActionDiagnosisMinimalDoseBusinessResult(Action action, RefDoseInfo refDoseInfo)
        {
            // Nothing
        }

        #endregion
    }
}
