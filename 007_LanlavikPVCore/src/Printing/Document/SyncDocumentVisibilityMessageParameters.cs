/*
 * Holds the parameters for document visibility sync messages and adds nothing to its base class.
 */
namespace Lanlavik.PV.Core.Printing.Document
{
    using Lanlavik.PV.Common.Sync;

    public class SyncDocumentVisibilityMessageParameters : SyncMessageParameters
    {
        public SyncDocumentVisibilityMessageParameters()
        {
        }
    }
}
