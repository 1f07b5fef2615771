/*
 * Opens the fertilizer delivery note printing dialog for the open delivery note input form.
 * FertilizerDeliveryNotePrintingCommand lazily creates a static command given only an execute
 * handler. Each run fetches the form through its proxy and wraps it in a new
 * FertilizerDeliveryNotePrinter. The printer saves the executed default only while the module is
 * editing, builds the parameters, and shows a FertilizerDeliveryNotePrintingForm built from the
 * source form's format state and a clone of the filter settings.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Printing.FertilizerDeliveryNoteSelection
{
    public class FertilizerDeliveryNotePrinter
    {
        /// <summary>
        /// Source input form: its Module gives the editing state, the manager, the selected ids and
        /// the default filter, and its FormatStateManager gives the format state.
        /// </summary>
        private readonly InputFertilizerDeliveryNoteForm _fertilizeDeliverynoteForm;

        public InputFertilizerDeliveryNoteModule Module
        {
            get { return _fertilizeDeliverynoteForm.Module; }
        }

        public FertilizerDeliveryNotePrinter(InputFertilizerDeliveryNoteForm form)
        {
            _fertilizeDeliverynoteForm = form;
        }

        /// <summary>
        /// The save happens only while the module is editing. The dialog uses a clone of the
        /// module's DefaultFilter, and its result is ignored.
        /// </summary>
        internal void Print(FertilizerDeliveryNotePrintings codePrintings)
        {
            if (Module.IsEditing)
            {
                Module.Manager.SaveExecutedDefault(_fertilizeDeliverynoteForm);
            }
            BuildPrintForm(Module.DefaultFilter).ShowDialog(BuildPrintingParameters(codePrintings));
        }

        /// <summary>
        /// Task path: the module's selected ids are replaced by the caller's list, and the preview
        /// flag is set on the detail parameters. The dialog is built from the task's default filter
        /// settings. It returns true only on Ok, and the dialog is disposed afterwards.
        /// </summary>
        internal bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            var result = false;

            if (Module.IsEditing)
            {
                Module.Manager.SaveExecutedDefault(_fertilizeDeliverynoteForm);
            }
            var documentPrintingParameter = BuildPrintingParameters(taskParameters.FertilizerDeliveryNotePrinting);
            documentPrintingParameter.SelectedIds = selectedIds;
            documentPrintingParameter.DetailPrintingParameters.ChangeFilterPreviewExecuting = changeFilterPreviewExecuting;

            using (var form = BuildPrintForm(taskParameters.DocumentParameters.DefaultFilterSettings))
            {
                switch (form.ShowDialog(documentPrintingParameter))
                {
                    case DialogResult.Ok:
                        result = true; 
                        break;
                    default:
                        result = false;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// The dialog receives the source form's current format state and a clone of the given
        /// settings, never the passed instance.
        /// </summary>
        private Progiciel.Windows.UIForm BuildPrintForm(Common.Settings.DefaultFilterSettings defaultFilterSettings)
        {
            var defaultFilterSettingsClone = defaultFilterSettings.Clone();

            return new Printing.FertilizerDeliveryNote.FertilizerDeliveryNotePrintingForm
                (_fertilizeDeliverynoteForm.FormatStateManager.GetFormatState(), defaultFilterSettingsClone);
        }



        /// <summary>
        /// The selected ids start from Module.PrintingSelectedIds(), and the task path may
        /// overwrite them. The detail parameters are always
        /// FertilizerDeliveryNoteSelectionPrintingParameters.
        /// </summary>
        private Common.Printing.DocumentPrintingParameters BuildPrintingParameters(FertilizerDeliveryNotePrintings printing)
        {
            var documentPrintingParameter = new Common.Printing.DocumentPrintingParameters();
            documentPrintingParameter.SelectedIds = Module.PrintingSelectedIds();
            documentPrintingParameter.DocumentCode = DocumentCode(printing);
            documentPrintingParameter.InputKind = Common.Lookup.InputKinds.FertilizeDeliveryNoteInputForm;
            documentPrintingParameter.DetailPrintingParameters = new Common.Printing.FertilizerDeliveryNoteSelectionPrintingParameters();
            return documentPrintingParameter;
        }

        /// <summary>
        /// Only FertilizerDeliveryNoteListPrinting maps to DocumentCodes.FertilizeDeliveryNote; any
        /// other value yields DocumentCodes.Undefined.
        /// </summary>
        private static DocumentCodes DocumentCode(FertilizerDeliveryNotePrintings printing)
        {
            if (printing == FertilizerDeliveryNotePrintings.FertilizerDeliveryNoteListPrinting)
            {
                return DocumentCodes.FertilizeDeliveryNote;
            }
            return DocumentCodes.Undefined;
        }
    }

    public static class FertilizerDeliveryNotePrintingCommand
    {
        private static DelegateCommand _printingCommand;

        public static DelegateCommand PrintingCommand
        {
            get
            {
                if (_printingCommand == null)
                {
                    // Created with the execute handler alone, so no can-execute check is attached
                    // to this command.
                    _printingCommand = new DelegateCommand("PrintingCommand",
                                                           typeof(FertilizerDeliveryNotePrintingCommand),
                                                           PrintingCommand_Execute);
                }
                return _printingCommand;
            }
        }

        #region Commands

        /// <summary>
        /// The parameter must be a boxed FertilizerDeliveryNotePrintings value, as it is cast
        /// directly.
        /// </summary>
        private static void PrintingCommand_Execute(object parameter)
        {
            Printer().Print((Common.Printing.FertilizerDeliveryNotePrintings)parameter);
        }

        public static bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
        }

        /// <summary>
        /// A new printer is built on every call, around whatever form instance the proxy returns.
        /// </summary>
        private static FertilizerDeliveryNotePrinter Printer()
        {
            var fertilizeDeliverynotetForm = (InputFertilizerDeliveryNoteForm)UIFormProxy<InputFertilizerDeliveryNoteFormProxy>.Instance.GetInstance();
            return new FertilizerDeliveryNotePrinter(fertilizeDeliverynotetForm);
        }
        #endregion
    }
}
