/*
 * Builds the localized text of a sync message for an ExclusionCause. It reads the resource string
 * for the message id and loads the cause's farm group through the lookup cache. Only for the
 * FarmGroupDeleted error kind is the group's name passed as format argument {0}.
 */
#region Usings
using System.Globalization;

using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik;
#endregion Usings

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Classe SyncExclusionCauseRuleService.
    /// </summary>
    public class SyncExclusionCauseRuleService : SyncRuleService<ExclusionCause, SyncExclusionCauseMessageParameters>
    {
        #region Protected methods
        /// <summary>
        /// Récupère le message de synchronisation.
        /// </summary>
        /// <param name="entity">L'entité concernée.</param>
        /// <param name="syncMessageParameters">Les paramètres du message.</param>
        /// <param name="connect">La connection.</param>
        /// <param name="businessResult">Le résultat des validations.</param>
        protected override string GetSyncMessage(ExclusionCause entity, SyncExclusionCauseMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            string syncMessage = string.Empty;
            object[] args = null;

            syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // The farm group is loaded before the kind is checked, so the lookup runs for every
            // message.
            var farmGroup = Third.LoadThirdService.GetFarmGroup(entity.FarmGroupId, GetLookupCache<Common.Third.Farm.LookupFarmGroup>(), connect, businessResult);

            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.FarmGroupDeleted)
            {
                // The farm group's name fills placeholder {0} of the FarmGroupDeleted message.
                args = new object[] { farmGroup.Name };
            }

            // Other kinds are formatted with an empty argument array. Their resource text must
            // have no placeholders, because string.Format throws FormatException for an index that
            // has no argument.
            syncMessage = string.Format(CultureInfo.CurrentCulture, syncMessage, args ?? new object[0]);

            return syncMessage;
        }
        #endregion Protected methods
    }
}
