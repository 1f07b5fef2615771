using Lanlavik.Data;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Printing.Document
{
    using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;

    /// <summary>
    /// Message parameters for Document Category synchronization rule.
    /// </summary>
    public class SyncDocumentCategoryMessageParameters : SyncMessageParameters
    {
    }

    /// <summary>
    /// Document category synchronization rules.
    /// </summary>
    public class SyncDocumentCategoryRuleService : SyncRuleService<DocumentCategory, SyncDocumentCategoryMessageParameters>
    {
        /// <summary>
        /// Gets the sync message.
        /// </summary>
        /// <param name="entity">The Document Category.</param>
        /// <param name="syncMessageParameters">Message parameters for Document Category synchronization rule.</param>
        /// <param name="connect">The connection.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>The sync message.</returns>
        protected override string GetSyncMessage(DocumentCategory entity, SyncDocumentCategoryMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Stays empty for every error kind other than DeletedModified.
            string syncMessage = string.Empty;

            // Only an edit that conflicts with a synchronised deletion gets a message, built from
            // MessageId with the category name inserted.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
                syncMessage = Lanlavik.ApplicationResources.Instance.GetString(syncMessageParameters.MessageId, entity.Name);

            return syncMessage;
        }
    }
}
