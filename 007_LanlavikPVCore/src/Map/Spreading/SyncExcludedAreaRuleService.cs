#region Usings
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik;
#endregion Usings

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Classe SyncExcludedAreaRuleService.
    /// </summary>
    public class SyncExcludedAreaRuleService : SyncRuleService<ExcludedArea, SyncExcludedAreaMessageParameters>
    {
        #region Protected methods
        /// <summary>
        /// Récupère le message de synchronisation.
        /// </summary>
        /// <param name="entity">L'entité concernée.</param>
        /// <param name="syncMessageParameters">Les paramètres du message.</param>
        /// <param name="connect">La connection.</param>
        /// <param name="businessResult">Le résultat des validations.</param>
        protected override string GetSyncMessage(ExcludedArea entity, SyncExcludedAreaMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            // Excluded areas need no lookup, so the message is the resource text as is, with no
            // format arguments.
            string syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            return syncMessage;
        }
        #endregion Protected methods
    }
}
