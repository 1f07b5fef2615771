using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// Services associated to soil analysis sync: the messages shown in the Sync Server screen.
    /// </summary>
    public class SyncSoilAnalysisRuleService : SyncRuleService<Common.Analysis.SoilAnalysis.SoilAnalysis, SyncSoilAnalysisMessageParameters>
    {
        /// <summary>
        /// The message of the given resource, with the analysis's name as {0} and its number as {1}.
        /// </summary>
        protected override string GetSyncMessage(Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis, SyncSoilAnalysisMessageParameters syncMessageParameters,
            Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(soilAnalysis, "soilAnalysis");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            string format = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
            return string.Format(CultureInfo.CurrentCulture, format, soilAnalysis.Description?.Name, soilAnalysis.Description?.Number);
        }
    }
}
