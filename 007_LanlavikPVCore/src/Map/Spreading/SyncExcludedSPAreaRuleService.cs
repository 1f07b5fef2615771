using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Informations des messages de synchroinisation des zones d'épandage exclues
    /// </summary>
    public class SyncExcludedSPAreaRuleService : SyncRuleService<ExcludedSPArea, SyncExcludedSPAreaMessageParameters>
    {
        /// <summary>
        /// Recupère le message de synchro
        /// </summary>
        /// <param name="entity">L'entité en cours de syncho</param>
        /// <param name="syncMessageParameters">Les informations sur le message de synchro</param>
        /// <param name="connect">La connection en cours</param>
        /// <param name="businessResult">Le résultat en cours</param>
        /// <returns>Le message</returns>
        protected override string GetSyncMessage(ExcludedSPArea entity, SyncExcludedSPAreaMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            // The message is the resource text for MessageId alone; the entity and connection are
            // not used.
            return ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
        }
    }
}
