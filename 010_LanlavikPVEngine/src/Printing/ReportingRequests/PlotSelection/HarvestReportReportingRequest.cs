/*
 * Harvest report request that adds nothing to the iteration setup or parameters it inherits from
 * PlotSelectionWithActionReportingRequest.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using IterationParametersBase = Lanlavik.PV.Engine.Printing.IterationParameters.IterationParametersBase;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Classe du rapport de récolte
    /// </summary>

    public class HarvestReportReportingRequest : PlotSelectionWithActionReportingRequest
    {
        #region Méthodes

        /// <summary>
        /// Only forwards to the parent, so the parent's full set of entries is used unchanged.
        /// </summary>
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }
        #endregion Méthodes
    }
}
