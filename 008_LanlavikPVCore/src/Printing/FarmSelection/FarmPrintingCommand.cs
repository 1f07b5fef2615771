/*
 * Opens the dialog for one of the farm-level printings, starting from the open plot input form.
 * FarmPrintingCommand exposes a lazily created static command that is enabled only when that form
 * is open and lists items. When the command runs, it fetches the form through its proxy and wraps
 * it in a new FarmPrinter. FarmPrinter saves the form's executed default, builds
 * DocumentPrintingParameters, picks the dialog that matches the FarmPrintings value and shows it.
 * The task path via Print(taskParameters, ...) follows the same steps, but takes its ids, document
 * code and filter settings from the caller and reports whether the dialog ended with Ok.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.EffluentStock;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Core.Printing.AverageLivestock;
using Lanlavik.PV.Core.Printing.EffluentStock;
using Lanlavik.PV.Core.Printing.EnvironmentalIndicators;
using Lanlavik.PV.Core.Printing.PACDiagnosis;
using Lanlavik.PV.Core.Printing.PurchaseReport;
using Lanlavik.PV.Core.Printing.FodderBalance;
using Lanlavik.PV.Core.Printing.NFluxDeclaration;
using Lanlavik.PV.Core.Printing.PER;
using Lanlavik.PV.Core.Printing.HighEnvironnementalValue;
using Lanlavik.PV.Core.Printing.PACDeclaration;
using Lanlavik.PV.Core.Printing.PACEcoPlan;

namespace Lanlavik.PV.Core.Printing.FarmSelection
{

    /// <summary>Gestion de l'impression de la liste des Exploitations</summary>
    public class FarmPrinter
    {
        #region Members
        /// <summary>
        /// Source form whose Module supplies the manager, the plot filter and the default filter
        /// settings for every printing built here.
        /// </summary>
        private readonly InputPlotForm _plotForm;
        #endregion

        #region Constructeur(s)
        public FarmPrinter(InputPlotForm fieldForm)
        {
           _plotForm = fieldForm;
        }

        public FarmPrinter()
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Read through to the form on each access rather than cached, so it always reflects the
        /// form's current module.
        /// </summary>
        public InputPlotModule Module
        {
            get { return _plotForm.Module; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Interactive path: the executed default is saved before anything is built. The dialog
        /// gets the DocumentCode Farms and an empty SelectedIds list, and its filter is cloned from
        /// the plot filter's default settings. The dialog result is not used.
        /// </summary>
        public void Print(FarmPrintings farmPrinting)
        {
            Module.Manager.SaveExecutedDefault(_plotForm);
            var printingParameters = BuildPrintingParameters(farmPrinting);
            var f = BuildPrintForm(farmPrinting);
            f.ShowDialog(printingParameters);
        }

        /// <summary>
        /// Task path: it starts from the same parameters as the interactive Print. It then
        /// overwrites SelectedIds with the caller's list and DocumentCode with the task's code, and
        /// builds the dialog from the task's own default filter settings. It returns true only when
        /// the dialog closes with Ok.
        /// </summary>
        public bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            var result = false;

            Module.Manager.SaveExecutedDefault(_plotForm);
            var documentPrintingParameter = BuildPrintingParameters(taskParameters.FarmPrinting);
            documentPrintingParameter.SelectedIds = selectedIds;
            documentPrintingParameter.DocumentCode = taskParameters.DocumentCode;
			
			(documentPrintingParameter.DetailPrintingParameters as FarmSelectionPrintingParameters).ChangeFilterPreviewExecuting = changeFilterPreviewExecuting;
            
			// The using block disposes the dialog once ShowDialog returns, whatever the result.
			using (var form = BuildPrintForm(taskParameters.FarmPrinting, taskParameters.DocumentParameters.DefaultFilterSettings))
            {
                // Any result other than DialogResult.Ok, cancel included, gives false.
                switch (form.ShowDialog(documentPrintingParameter))
                {
                    case DialogResult.Ok: result = true; break;
                    default: result = false; break;
                }
            }

            return result;
        }

        /// <summary>
        /// Interactive overload: it uses the default filter settings held by the plot filter of the
        /// source form.
        /// </summary>
        private Progiciel.Windows.UIForm BuildPrintForm(FarmPrintings farmPrinting)
        {
            return BuildPrintForm(farmPrinting, Module.PlotFilter.DefaultFilterSettings);
        }

        /// <summary>
        /// The settings are cloned before the switch, so each dialog receives the clone and never
        /// the passed instance. A null argument fails on Clone before any value is examined. Each
        /// listed FarmPrintings value gets its own dialog type, and any other value throws
        /// NotImplementedException.
        /// </summary>
        private static Progiciel.Windows.UIForm BuildPrintForm(FarmPrintings farmPrinting, Common.Settings.DefaultFilterSettings defaultFilterSettings)
        {
            var defaultFilterSettingsClone = defaultFilterSettings.Clone();

            switch (farmPrinting)
            {
                case FarmPrintings.AverageLivestockPrinting:
                    return new AverageLivestockPrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.EffluentStockPrinting:
                    return new EffluentStockPrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.EnvironmentalIndicatorsPrinting:
                    return new EnvironmentalIndicatorsPrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.PACDiagnosisPrinting:
                    return new PACDiagnosisPrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.PurchaseReportPrinting:
                    return new PurchaseReportPrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.FodderBalancePrinting:
                    return new FodderBalancePrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.NFluxDeclarationPrinting:
                    return new NFluxDeclarationPrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.PERPrinting:
                    return new PERPrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.HighEnvironnementalValuePrinting:
                    return new HighEnvironnementalValuePrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.PACDeclarationPrinting:
                    return new PACDeclarationPrintingForm(defaultFilterSettingsClone);
                case FarmPrintings.PACEcoPlanPrinting:
                    return new PACEcoPlanPrintingForm(defaultFilterSettingsClone);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The input filter is the plot filter object itself, not a copy. EffluentStockPrinting
        /// gets EffluentStockPrintingParameters, and every other value gets
        /// FarmSelectionPrintingParameters. Both carry the requested FarmPrinting value.
        /// </summary>
        private DocumentPrintingParameters BuildPrintingParameters(FarmPrintings printing)
        {
            var documentPrintingParameter = new DocumentPrintingParameters();
            documentPrintingParameter.InputFilter = Module.PlotFilter;
            documentPrintingParameter.SelectedIds = new List<Guid>();
            documentPrintingParameter.DocumentCode = DocumentCodes.Farms;
            documentPrintingParameter.InputKind = Common.Lookup.InputKinds.FarmsPluginInputForm;
            if (printing == FarmPrintings.EffluentStockPrinting)
            {
                documentPrintingParameter.DetailPrintingParameters = new EffluentStockPrintingParameters() { FarmPrinting = printing };
            }
            else
            {
                documentPrintingParameter.DetailPrintingParameters = new FarmSelectionPrintingParameters() { FarmPrinting = printing };
            }
            return documentPrintingParameter;
        }
        #endregion
    }

    /// <summary>
    /// Classe de gestion de la commande d'impression de la liste des exploitations
    /// </summary>
    public static class FarmPrintingCommand
    {
        /// <summary>
        /// Backing field for the command, filled on the first read of PrintingCommand.
        /// </summary>
        private static DelegateCommand _printingCommand;
        /// <summary>
        /// Built on first access with both the execute and can-execute handlers, and the same
        /// instance is returned afterwards.
        /// </summary>
        public static DelegateCommand PrintingCommand
        {
            get
            {
                if (_printingCommand == null)
                {
                    _printingCommand = new DelegateCommand("PrintingCommand", typeof(FarmPrintingCommand), PrintingCommand_Execute, PrintingCommand_CanExecute);
                }
                return _printingCommand;
            }
        }

        #region Commands
        /// <summary>
        /// A null parameter disables the command. Otherwise the state of the open form decides.
        /// </summary>
        private static bool PrintingCommand_CanExecute(object parameter)
        {
            //Dans le cas ou il n'y a pas de paramètres :
            if (parameter == null)
            {
                return false;
            }

            return CanPrint();
        }

        /// <summary>
        /// The parameter must be a boxed FarmPrintings value, since it is cast directly.
        /// </summary>
        private static void PrintingCommand_Execute(object parameter)
        {
            Printer().Print((FarmPrintings) parameter);
        }

        /// <summary>
        /// Every call builds a new FarmPrinter around the form instance currently held by the
        /// proxy.
        /// </summary>
        private static FarmPrinter Printer()
        {
            var farmForm = (InputPlotForm)UIFormProxy<InputPlotFormProxy>.Instance.GetInstance();
            return new FarmPrinter(farmForm);
        }

        /// <summary>
        /// Entry point for printing tasks: it returns the result of the printer's task path, which
        /// is true only on Ok.
        /// </summary>
        public static bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
            }

            #endregion
        /// <summary>
        /// Returns true only when the proxy holds a form and its Module's CurrentItems is non-null
        /// with at least one item. For example, an open form with 0 items gives false.
        /// </summary>
        private static bool CanPrint()
        {
            // Cas : liste d'exploitation OUVERTE : 
            if (UIFormProxy<InputPlotFormProxy>.Instance.HasInstance())
            {
                var farmForm = (InputPlotForm)UIFormProxy<InputPlotFormProxy>.Instance.GetInstance();
                // Si des elements sont référencés
                if (farmForm.Module.CurrentItems != null && farmForm.Module.CurrentItems.Count != 0)
                {
                    return true;
                }
            }
            // Dans tous les autres cas :
            return false;
        }
    }
}
