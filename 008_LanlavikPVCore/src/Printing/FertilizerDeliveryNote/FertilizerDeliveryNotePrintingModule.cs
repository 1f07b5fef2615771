/*
 * Printing module for fertilizer delivery notes: it sets its document kind, passes the same kind
 * to the selection module it is given, and keeps that module for the form.
 */
using Lanlavik.PV.Core.Printing.FertilizerDeliveryNoteSelection;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Core.Printing.FertilizerDeliveryNote
{
    public class FertilizerDeliveryNotePrintingModule : FertilizerDeliveryNoteSelectionPrintingModule
    {
        public FertilizerDeliveryNotePrintingModule(SelectedFertilizerDeliveryNoteModule selectedFertilizerDeliveryNoteModule)
        {
            DocumentKind = DocumentKinds.FertilizerDeliveryNoteDocuments;
            selectedFertilizerDeliveryNoteModule.DocumentKind = DocumentKind;
            SelectedFertilizerDeliveryNoteModule = selectedFertilizerDeliveryNoteModule;
        }
    }
}
