/*
 * Harvest-year selection report that keeps the base iteration parameter set; its override only
 * calls the base implementation.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.HarvestYearSelection
{
    public class LicenceAndVolumetryReportingRequest : HarvestYearSelectionReportingRequest
    {
        #region Init

        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
        }
        #endregion
    }
}
