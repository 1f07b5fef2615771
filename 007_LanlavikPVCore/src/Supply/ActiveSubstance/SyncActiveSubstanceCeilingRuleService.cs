/*
 * Builds the text of a synchronisation message for an active substance ceiling. The entity, the
 * parameters and their MessageId must not be null. The method loads the resource string named by
 * MessageId and formats it with an empty string as its only argument.
 */
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// Service de règle métier de la synchronisation de l'entité ActiveSubstanceCeiling.
    /// </summary>
    public class SyncActiveSubstanceCeilingRuleService : SyncRuleService<ActiveSubstanceCeiling, SyncActiveSubstanceMessageParameters>
    {
        /// <inheritdoc />
        protected override string GetSyncMessage(ActiveSubstanceCeiling entity, SyncActiveSubstanceMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, nameof(entity));
            ParameterHelper.CheckNullParameter(syncMessageParameters, nameof(syncMessageParameters));
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, nameof(syncMessageParameters.MessageId));

            // A {0} placeholder in the resource becomes empty. Formatting uses the current
            // culture.
            return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), string.Empty);
        }
    }
}
