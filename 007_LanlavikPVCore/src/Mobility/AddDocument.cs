/*
 * Maps a mobile add-document request onto a new Document by copying its id, platform id, name,
 * date, size and last modification date. It saves the document as a one-item list through
 * DocumentDalService with no connection passed, and lets MobileServiceExt.CheckBr examine the save
 * result before Run returns true.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Document;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Core.Document;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Mobility
{
    public class AddDocument : MobileServiceBase<RequestAddDocumentParams, bool>
    {
        public override bool Run(RequestAddDocumentParams param)
        {
            Common.Document.Document document = new Common.Document.Document();
            document.Id = param.Id;
            document.PlateformId = param.PlateformId;
            document.Name = param.Name;
            document.UtcDate = param.UtcDate;
            document.Size = param.Size;
            document.LastModificationUtcDate = param.LastModificationUtcDate;

            BusinessResult brSave = new BusinessResult();
            DocumentDalService.Save(new List<Common.Document.Document> { document }, connect: null, br: brSave);
            MobileServiceExt.CheckBr(brSave);

            return true;
        }
    }
}
