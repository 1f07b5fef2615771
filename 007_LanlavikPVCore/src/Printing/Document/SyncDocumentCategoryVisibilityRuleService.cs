/*
 * Formats the sync conflict message for a document category visibility, keyed by its
 * DocumentCategoryId; the parameter class adds nothing to SyncMessageParameters.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Printing.Document
{
  public class SyncDocumentCategoryVisibilityMessageParameters : SyncMessageParameters
  {
  }

  public class SyncDocumentCategoryVisibilityRuleService : 
    SyncRuleService<DocumentCategoryVisibility, SyncDocumentCategoryVisibilityMessageParameters>
  {
    protected override string GetSyncMessage(
      DocumentCategoryVisibility entity,
      SyncDocumentCategoryVisibilityMessageParameters syncMessageParameters,
      Progiciel.Data.Connect connect,
      BusinessResult businessResult)
    {
      string syncMessage = string.Empty;
      // Only the DeletedModified kind yields text: the MessageId resource formatted with the
      // category id. Any other kind returns an empty string.
      if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
        syncMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId, (object) entity.DocumentCategoryId);
      return syncMessage;
    }
  }
}
