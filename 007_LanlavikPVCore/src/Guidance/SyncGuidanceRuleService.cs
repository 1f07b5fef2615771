using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Règles de validation des consignes (synchronisation)
    /// </summary>
    public class SyncGuidanceRuleService : SyncRuleService<Common.Guidance.Guidance, SyncGuidanceMessageParameters>
    {
        /// <summary>
        /// Construit un message de Synchro pour un PV.Guidance
        /// </summary>
        /// <param name="entity">Entite concernée par la synchro</param>
        /// <param name="syncMessageParameters">Arguments pour la construction du message</param>
        /// <param name="connect">Connexion courante</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>Le message construit</returns>
        protected override string GetSyncMessage(Common.Guidance.Guidance entity,
            SyncGuidanceMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            var message = string.Empty;
            // The message defaults to no format arguments, so a resource with placeholders would
            // make string.Format throw for kinds other than DescriptionDataDeleted.
            var messageParameters = new object[] { };

            message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                // For DescriptionDataDeleted, the entity caption fills placeholder {0} of the
                // resource text.
                messageParameters = new object[] { entity.Caption };
            }
            message = string.Format(CultureInfo.CurrentCulture, message, messageParameters);

            return message;
        }
    }
}
