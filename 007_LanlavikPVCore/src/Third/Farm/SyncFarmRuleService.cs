/*
 * Builds the text of a farm sync message by checking its inputs, loading a resource string by
 * message id, and filling it with the farm's name under the current culture.
 */
using System.Text;

using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common;

using Lanlavik.Data;
using Lanlavik.PV.Common.List;
using System.Globalization;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Third;		
				
namespace Lanlavik.PV.Core.Third.Farm
{
    #region SyncRuleService

    /// <summary>
    /// Specializes the generic sync rule service for farms and overrides only the message text.
    /// </summary>
    public class SyncFarmRuleService : SyncRuleService<PV.Common.Third.Farm.Farm, SyncFarmMessageParameters>
    {
        protected override string GetSyncMessage(PV.Common.Third.Farm.Farm entity, SyncFarmMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            // The entity, the parameters and MessageId are checked first, so a missing value fails
            // before the resource lookup runs.
            ParameterHelper.CheckNullParameter(entity, "farm");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            string res = null;
            // The resource text serves as the format template: its {0} receives the farm name, and
            // a {1} would make string.Format throw FormatException.
            res = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // nom de l'exploitation
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, res, entity.ThirdDescription.Name);
        }
    }
    #endregion SyncRuleService
}
