/*
 * Builds the text of a synchronization message for a document visibility. It returns a resource
 * string only when the error kind is deleted-modified, and an empty string for any other kind.
 */
namespace Lanlavik.PV.Core.Printing.Document
{
    using Lanlavik.Data;
    using System.Text;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.ServiceModel;
    using Lanlavik.PV.Common.Printing.Document;
    using Lanlavik.PV.Common;


    public class SyncDocumentVisibilityRuleService : SyncRuleService<DocumentVisibility, SyncDocumentVisibilityMessageParameters>
    {
        protected override string GetSyncMessage(DocumentVisibility entity, SyncDocumentVisibilityMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            string message = string.Empty;
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
            {
                // The resource named by MessageId is looked up with the visibility's
                // DocumentTaskPVId passed as its argument.
                message = Lanlavik.ApplicationResources.Instance.GetString(syncMessageParameters.MessageId, entity.DocumentTaskPVId);
            }

            return message;
        }
    }
}
