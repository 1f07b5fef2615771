/*
 * Builds the localized text of a sync message for an ExclusionZone. It reads the resource string
 * for the message id and loads the zone's farm through the lookup cache. Only for the FarmDeleted
 * error kind is the farm's name supplied as format argument {0}.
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
    /// Classe SyncExclusionZoneRuleService.
    /// </summary>
    public class SyncExclusionZoneRuleService : SyncRuleService<ExclusionZone, SyncExclusionZoneMessageParameters>
    {
        #region Protected methods
        /// <summary>
        /// Récupère le message de synchronisation.
        /// </summary>
        /// <param name="entity">L'entité concernée.</param>
        /// <param name="syncMessageParameters">Les paramètres du message.</param>
        /// <param name="connect">La connection.</param>
        /// <param name="businessResult">Le résultat des validations.</param>
        protected override string GetSyncMessage(ExclusionZone entity, SyncExclusionZoneMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            string syncMessage = string.Empty;
            object[] args = null;

            syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // The farm lookup runs before the kind check, so every message triggers it.
            var farm = Third.LoadThirdService.GetFarm(entity.FarmId, GetLookupCache<Common.Third.Farm.LookupFarm>(), connect, businessResult);

            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted)
            {
                // The farm's name fills placeholder {0} of the FarmDeleted message.
                args = new object[] { farm.Name };
            }

            // Other kinds are formatted with no arguments. A placeholder in their resource text
            // would make string.Format throw FormatException.
            syncMessage = string.Format(CultureInfo.CurrentCulture, syncMessage, args ?? new object[0]);

            return syncMessage;
        }
        #endregion Protected methods
    }
}
