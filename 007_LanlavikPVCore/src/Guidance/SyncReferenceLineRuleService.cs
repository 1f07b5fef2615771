using Lanlavik.Data;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Service lié à la structure ReferenceLine
    /// </summary>
    public class SyncReferenceLineRuleService : SyncRuleService<ReferenceLine, SyncReferenceLineMessageParameters>
    {
        #region Méthode(s) protégée(s)
        /// <summary>
        /// Détermine le message de synchro
        /// </summary>
        /// <param name="entity">L'entité de la structure</param>
        /// <param name="syncMessageParameters">Les paramètres du message de synchronisation</param>
        /// <param name="connect">Les informations de connection</param>
        /// <param name="businessResult">L'objet businessResult qui sera retourné par le service à l'appelant</param>
        /// <returns>Le message de synchronisation</returns>
        protected override string GetSyncMessage(ReferenceLine entity, SyncReferenceLineMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            string messageResult = string.Empty;
            object[] parameters = new object[0];

            // The resource text is a composite format string whose placeholders must match the
            // parameters built below.
            messageResult = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // Only the deleted-description error supplies an argument, the entity name as {0};
            // other messages get an empty argument array, so a placeholder in their text would fail
            // at formatting.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                parameters = new object[] { entity.Name };
            }

            messageResult = string.Format(CultureInfo.CurrentCulture, messageResult, parameters);

            return messageResult;
        }
        #endregion
    }
}
