/*
 * Drives printing of a selection of supplies. It holds the selected supply module, whose ids and
 * document parameters feed the print task, and a flag telling whether the filter preview is
 * running. The printing form can raise a prepare-param change carrying DocumentPrintingParameters.
 * The handler then copies the preview flag, initialises the document lookup, hands the selected
 * ids and the derived document parameters to the selected supply module, and loads its data. When
 * a print task is built later, its parameters are read from that same module state.
 */
namespace Lanlavik.PV.Core.Printing.SupplySelection
{
    using System;
    using Lanlavik.PV.Common.Printing;
    using System.Collections.Generic;
    using Lanlavik.Windows;
    using PVPrintingTaskPVParameters = Engine.Printing.PrintingTaskPVParameters;
    using PVDocumentParameters = Engine.Printing.DocumentParametersBase;

    public class SupplySelectionPrintingModule : DocumentPrintingModuleBase<PVDocumentParameters>
    {
        private SelectedSupplyModule _selectedSupplyModule;
        private bool _changeFilterPreviewExecuting;

        public SupplySelectionPrintingModule()
        {
        }

        public SupplySelectionPrintingModule(SelectedSupplyModule selectedSupplyModule)
        {
            _selectedSupplyModule = selectedSupplyModule;
        }

        public SelectedSupplyModule SelectedSupplyModule
        {
            set
            {
                _selectedSupplyModule = value;
            }
            get
            {
                return _selectedSupplyModule;
            }
        }

        public bool ChangeFilterPreviewExecuting
        {
            get
            {
                return _changeFilterPreviewExecuting;
            }
            set
            {
                _changeFilterPreviewExecuting = value;
            }
        }

        protected override bool PrintingCommandsCanExecute()
        {
            bool returnvalue = false;
            // Printing stays disabled until a selected supply module exists with at least one
            // selected id; only then does the base class decide.
            if (_selectedSupplyModule != null && _selectedSupplyModule.SelectedIds != null && _selectedSupplyModule.SelectedIds.Count > 0)
                returnvalue = base.PrintingCommandsCanExecute();
            return returnvalue;
        }

        public void SupplySelectionPrintingFormPrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // Any other payload, including null, is ignored.
            if (e.Param != null && e.Param is DocumentPrintingParameters)
            {
                DocumentPrintingParameters documentPrintingParameters = (DocumentPrintingParameters)e.Param;
                // This runs first, so ChangeFilterPreviewExecuting is already taken from the
                // detail parameters before the document lookup is initialised.
                InitSpecificParameters(documentPrintingParameters);
                InitializeLookupDocumentPrinting(documentPrintingParameters.DocumentCode);
                SelectedSupplyModule.SelectedIds = documentPrintingParameters.SelectedIds;
                SelectedSupplyModule.DocumentParameters = SelectedSupplyModule.InitializeDocumentParametersBase(documentPrintingParameters);
                // Loading comes last so it works from the ids and document parameters assigned
                // just above.
                SelectedSupplyModule.LoadData();
            }
        }
        
        protected override PVPrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            PVPrintingTaskPVParameters printingTaskPVParameters = base.InitializePrintingTaskPVParameters();
            List<Guid> selectedIds = SelectedSupplyModule.SelectedIds;
            printingTaskPVParameters.DocumentParameters = SelectedSupplyModule.DocumentParameters;
            Engine.Printing.SelectedConceptParameters selectedConceptBy = new Engine.Printing.SelectedConceptParameters
            {
                ReportConceptKind = ReportConceptKinds.SupplySummaryPerTask,
                SelectedIds = selectedIds
            };
            // The data context is dropped and the concept dictionary is replaced. Earlier entries
            // are discarded, and the dictionary holds exactly one SupplySummaryPerTask entry
            // listing the selected ids.
            printingTaskPVParameters.DocumentParameters.DataContext = null;
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, Engine.Printing.SelectedConceptParameters>();
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.SupplySummaryPerTask, selectedConceptBy);
            // The task id and the one-element document id list both take the current DocumentId.
            printingTaskPVParameters.TaskPVId = DocumentId;
            printingTaskPVParameters.DocumentParameters.DocumentIds = new List<Guid>()
            {
                DocumentId
            };
            printingTaskPVParameters.ChangeFilterPreviewExecuting = ChangeFilterPreviewExecuting;
            // The farms filter is switched on only for the supplies selection document kind. Other
            // kinds leave IsFarmsFilter as it came in the module's document parameters.
            if (DocumentKind == DocumentKinds.SuppliesSelection)
            {
                printingTaskPVParameters.DocumentParameters.IsFarmsFilter = true;
            }
            return printingTaskPVParameters;
        }

        protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            // Reads the flag from the detail parameters, which SupplyPrinter fills with a
            // SupplySelectionPrintingParameters instance.
            ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
        }
    }
}
