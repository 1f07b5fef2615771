/*
 * Builds the user-facing sync message for a document. GetSyncMessage formats the resource named by
 * the parameters' MessageId with the document's name, and does so for two error kinds only.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Printing.Document
{
    public class SyncDocumentRuleService : SyncRuleService<Lanlavik.PV.Common.Printing.Document.Document, SyncDocumentMessageParameters>
    {
        /// <summary>
        /// Méthode retournant le message de synchronisation
        /// </summary>
        /// <param name="entity">entité concernée</param>
        /// <param name="syncMessageParameters">Paramètres du message de synchronisation</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat de la méthode appelante</param>
        /// <returns>Le message de synchronisation</returns>
        protected override string GetSyncMessage(Lanlavik.PV.Common.Printing.Document.Document entity, SyncDocumentMessageParameters syncMessageParameters, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            string syncMessage = string.Empty;
            // DescriptionDataDeleted and DeletedModified produce the same text from the same
            // MessageId and name; any other ErrorKind yields an empty string.
            if (syncMessageParameters.ErrorKind == CommonRef.DescriptionDataDeleted)
            {
                // entity.DocumentDescription must be non-null here, since its Name is read
                // directly.
                syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId, entity.DocumentDescription.Name);
            }
            else if (syncMessageParameters.ErrorKind == CommonRef.DeletedModified)
            {
                syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId, entity.DocumentDescription.Name);
            }
            // An empty string means no message is produced for this error kind.
            return syncMessage;
        }


    }
}
