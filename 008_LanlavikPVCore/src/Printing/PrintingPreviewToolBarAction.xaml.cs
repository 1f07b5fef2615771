/*
 * Provides the contextual toolbar tab shown above a report print preview, with refresh, print, PDF
 * export, zoom, filter-change and input-form commands. The commands are static DelegateCommands,
 * created on first access and shared by every open preview; each handler receives the preview's
 * DocumentRenderDataContext and mostly forwards to the matching command on its DocumentRender,
 * passing the UserControlInterop along. Handlers that need per-document state raise the static
 * _getTaskParameters event with a DocumentRender, and the instance whose stored task parameters
 * hold that same render hands them back. The parameterized constructor also wraps the render's
 * HosterClosed callback, so that closing the hoster unsubscribes the instance and puts the
 * previous callback back.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Printing.ActionSelection;
using Lanlavik.PV.Core.Printing.CadastralPlotSelection;
using Lanlavik.PV.Core.Printing.EquipmentSelection;
using Lanlavik.PV.Core.Printing.FarmSelection;
using Lanlavik.PV.Core.Printing.FertilizerDeliveryNoteSelection;
using Lanlavik.PV.Core.Printing.FieldSelection;
using Lanlavik.PV.Core.Printing.Map;
using Lanlavik.PV.Core.Printing.SaleReport;
using Lanlavik.PV.Core.Printing.SpreadingUnitSelection;
using Lanlavik.PV.Core.Printing.SupplySelection;
using Lanlavik.PV.Core.Printing.Third.FarmLaborSelection;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.Reporting.Rendering;
using System;
using System.IO;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    ///     Class that manages PrintingPreview's ToolBarAction.
    /// </summary>
    public partial class PrintingPreviewToolBarAction : ToolBarContextualTabGroupAction
    {
        #region Methods

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of PrintingPreviewToolBarAction class.
        /// </summary>
        public PrintingPreviewToolBarAction()
        {
            // Builds the XAML-declared elements such as xToolBarTabAction, xChangeFilter and
            // xCorrectErrorsToolBarGroupAction, which the parameterized constructor touches right
            // after chaining to this one.
            InitializeComponent();

            // Every instance joins the shared static event, including one built with this
            // constructor alone; such an instance has no task parameters, so DoGetTaskParameters
            // returns without answering.
            _getTaskParameters += DoGetTaskParameters;
        }

        /// <summary>
        ///     Do get task parameters.
        /// </summary>
        /// <param name="sender"> Sender of method. </param>
        /// <param name="e"> Argument. </param>
        private void DoGetTaskParameters(object sender, PrintingTaskPVParametersEventArgs e)
        {
            // Answers a lookup raised by the static command handlers; instances without
            // parameters, or calls without a render to match, leave the event argument untouched
            // so another subscriber can answer.
            if (e == null || e.DocumentRender == null || _taskParameters == null)
            {
                return;
            }

            // The match is by reference on the DocumentRender, so only the toolbar built for that
            // exact preview answers; with several previews open, each subscriber is asked and at
            // most the owning one sets the result.
            if (e.DocumentRender == _taskParameters.DocumentRender)
            {
                e.PrintingTaskPVParameters = _taskParameters;
            }
        }

        /// <summary>
        ///     Initializes a new instance of PrintingPreviewToolBarAction class.
        /// </summary>
        /// <param name="taskParameters"> Task Parameters. </param>
        public PrintingPreviewToolBarAction(PrintingTaskPVParameters taskParameters)
            : this()
        {
            // Kept per instance so the static handlers can reach it through the _getTaskParameters
            // lookup.
            _taskParameters = taskParameters;
            xToolBarTabAction.Header = taskParameters.DocumentName;

            // Hidden rather than Collapsed, so the error-correction group keeps its layout space
            // even when it is not shown; only one document kind makes it visible again.
            xCorrectErrorsToolBarGroupAction.Visibility = System.Windows.Visibility.Hidden;

            // Document kinds that cannot be re-filtered from the preview lose the change-filter
            // button; Collapsed removes its space from the toolbar layout.
            if (taskParameters.DocumentKind == DocumentKinds.SeedStockNotLabelled ||
                taskParameters.DocumentKind == DocumentKinds.Maps ||
                taskParameters.DocumentKind == DocumentKinds.PlotCard ||
                taskParameters.DocumentKind == DocumentKinds.GeofolinkDiagnosis)
            {
                xChangeFilter.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (taskParameters.DocumentKind == DocumentKinds.GlyphosateReductionStrategy)
            {
                // Only the glyphosate reduction strategy document shows the error-correction
                // group; this branch is an else, so it never applies to the four kinds above.
                xCorrectErrorsToolBarGroupAction.Visibility = System.Windows.Visibility.Visible;
            }

            // The render is cast to DocumentRender; the wrapping is skipped when there is no
            // render, and MyHosterClosed then never runs for this instance.
            if (_taskParameters != null && _taskParameters.DocumentRender != null)
            {
                // Saves the callback the render already had, then installs MyHosterClosed in its
                // place, so the original is still called later and can be restored.
                this.HosterClosed = (_taskParameters.DocumentRender as DocumentRender).HosterClosed;
                (_taskParameters.DocumentRender as DocumentRender).HosterClosed = MyHosterClosed;
            }
        }

        /// <summary>
        ///     HosterClosed
        /// </summary>
        public HosterClosed HosterClosed
        {
            // Holds the callback that was on the render before this instance wrapped it;
            // MyHosterClosed calls it and then clears it.
            get;
            set;
        }

        /// <summary>
        ///     My hoster closed
        /// </summary>
        /// <param name="documentRenderOfHoster"> Hosted creation document hosting reportViewer object </param>
        private void MyHosterClosed(DocumentRender documentRenderOfHoster)
        {
            // Leaves the static event first, so later lookups no longer reach this closed preview
            // and the static event stops keeping this instance reachable.
            _getTaskParameters -= DoGetTaskParameters;
            // Runs the saved callback with the render of the hoster being closed, then hands that
            // callback back to the render and drops this instance's copy.
            HosterClosed.Invoke(documentRenderOfHoster);
            (_taskParameters.DocumentRender as DocumentRender).HosterClosed = HosterClosed;
            HosterClosed = null;
        }
        #endregion Constructors

        #endregion Methods

        #region Properties
        #region RefreshCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _refreshCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand RefreshCommand
        {
            // Created on first read and then reused; because the field is static, every preview
            // toolbar binds to the same command object and tells previews apart only by the
            // command parameter.
            get
            {
                if (_refreshCommand == null)
                {
                    _refreshCommand = new DelegateCommand("RefreshCommand", typeof(PrintingPreviewToolBarAction), RefreshCommandExecuted);
                }

                return _refreshCommand;
            }

            set
            {
                // Allows the shared command to be replaced for all toolbars at once; the getter
                // builds a new one only if null is assigned.
                _refreshCommand = value;
            }
        }
        #endregion RefreshCommand

        #region PrintCurrentPageCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _printCurrentPageCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand PrintCurrentPageCommand
        {
            get
            {
                if (_printCurrentPageCommand == null)
                {
                    _printCurrentPageCommand = new DelegateCommand("PrintCurrentPageCommand", typeof(PrintingPreviewToolBarAction), PrintCurrentPageCommandExecuted);
                }

                return _printCurrentPageCommand;
            }

            set
            {
                _printCurrentPageCommand = value;
            }
        }
        #endregion PrintCurrentPageCommand

        #region PrintCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _printCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand PrintCommand
        {
            get
            {
                if (_printCommand == null)
                {
                    _printCommand = new DelegateCommand("PrintCommand", typeof(PrintingPreviewToolBarAction), PrintCommandExecuted);
                }

                return _printCommand;
            }

            set
            {
                _printCommand = value;
            }
        }
        #endregion PrintCommand

        #region PDFCurrentPageCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _pdfCurrentPageCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand PDFCurrentPageCommand
        {
            get
            {
                if (_pdfCurrentPageCommand == null)
                {
                    _pdfCurrentPageCommand = new DelegateCommand("PDFCurrentPageCommand", typeof(PrintingPreviewToolBarAction), PDFCurrentPageCommandExecuted);
                }

                return _pdfCurrentPageCommand;
            }

            set
            {
                _pdfCurrentPageCommand = value;
            }
        }
        #endregion PDFCurrentPageCommand

        /// <summary>
        /// Makes sure the folder of the PDF export path exists before an export runs;
        /// Directory.CreateDirectory does nothing when the folder is already there.
        /// </summary>
        private static void CheckPath(DocumentRenderDataContext dataContextPreview)
        {
            var filePath = dataContextPreview.DocumentRender.PreviewSettings.ExportPdfSettings.ExportFilePath;
            // Path.GetDirectoryName keeps only the folder part, e.g. C:\Exports\Report.pdf gives
            // C:\Exports.
            var folderPath = Path.GetDirectoryName(filePath);
            try
            {
                // Any failure here (invalid path, missing drive, no rights) is caught, and the
                // path is rewritten instead of the export being stopped.
                Directory.CreateDirectory(folderPath);
            }
            catch (Exception)
            {
                // Falls back to the user's personal documents folder while keeping the file name,
                // e.g. X:\Reports\Plan.pdf on an unavailable drive becomes <Documents>\Plan.pdf;
                // the folder itself is not created here.
                var personalFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var fileName = Path.GetFileName(filePath);
                // Writes back into the render's preview settings, so the new path stays for later
                // exports from the same preview.
                dataContextPreview.DocumentRender.PreviewSettings.ExportPdfSettings.ExportFilePath = personalFolderPath + "\\" + fileName;
            }
        }

        #region PDFCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _pdfCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand PDFCommand
        {
            get
            {
                if (_pdfCommand == null)
                {
                    _pdfCommand = new DelegateCommand("PDFCommand", typeof(PrintingPreviewToolBarAction), PDFCommandExecuted);
                }

                return _pdfCommand;
            }

            set
            {
                _pdfCommand = value;
            }
        }
        #endregion PDFCommand

        #region ChangeFilterCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _changeFilterCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand ChangeFilterCommand
        {
            // Read-only, unlike most of the other commands, so this shared instance cannot be
            // replaced from outside.
            get
            {
                if (_changeFilterCommand == null)
                {
                    _changeFilterCommand = new DelegateCommand("ChangeFilterCommand", typeof(PrintingPreviewToolBarAction), ChangeFilterCommand_Executed);
                }

                return _changeFilterCommand;
            }
        }
        #endregion ChangeFilterCommand

        #region ZoomPageCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _zoomPageCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand ZoomPageCommand
        {
            get
            {
                if (_zoomPageCommand == null)
                {
                    _zoomPageCommand = new DelegateCommand("ZoomPageCommand", typeof(PrintingPreviewToolBarAction), ZoomPageExecuted);
                }

                return _zoomPageCommand;
            }

            set
            {
                _zoomPageCommand = value;
            }
        }
        #endregion ZoomPageCommand

        #region ZoomFullWidthCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _zoomFullWidthCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand ZoomFullWidthCommand
        {
            get
            {
                if (_zoomFullWidthCommand == null)
                {
                    _zoomFullWidthCommand = new DelegateCommand("ZoomFullWidthCommand", typeof(PrintingPreviewToolBarAction), ZoomFullWidthExecuted);
                }

                return _zoomFullWidthCommand;
            }

            set
            {
                _zoomFullWidthCommand = value;
            }
        }
        #endregion ZoomFullWidthCommand

        #region ZoomRealSizeCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _zoomRealSizeCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand ZoomRealSizeCommand
        {
            get
            {
                if (_zoomRealSizeCommand == null)
                {
                    _zoomRealSizeCommand = new DelegateCommand("ZoomRealSize", typeof(PrintingPreviewToolBarAction), ZoomRealSizeExecuted);
                }

                return _zoomRealSizeCommand;
            }

            set
            {
                _zoomRealSizeCommand = value;
            }
        }
        #endregion ZoomRealSizeCommand

        #region ShowIsletInputCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _showIsletInputCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand ShowIsletInputCommand
        {
            get
            {
                if (_showIsletInputCommand == null)
                {
                    _showIsletInputCommand = new DelegateCommand("ShowIsletInputCommand", typeof(PrintingPreviewToolBarAction), ShowIsletInputCommand_Execute);
                }

                return _showIsletInputCommand;
            }
        }
        #endregion ShowIsletInputCommand

        #region ShowPlotInputCommand

        /// <summary>
        ///     Command method variable.
        /// </summary>
        private static DelegateCommand _showPlotInputCommand;

        /// <summary>
        ///     Gets Command method.
        /// </summary>
        public static DelegateCommand ShowPlotInputCommand
        {
            get
            {
                if (_showPlotInputCommand == null)
                {
                    _showPlotInputCommand = new DelegateCommand("ShowPlotInputCommand", typeof(PrintingPreviewToolBarAction), ShowPlotInputCommand_Execute);
                }

                return _showPlotInputCommand;
            }
        }
        #endregion ShowPlotInputCommand

        #endregion Properties
        #region Command Methods
        #region RefreshCommand
        /// <summary>
        /// Refresh either restarts the Geofolink diagnosis or reloads settings and map state and
        /// redraws the current report.
        /// </summary>
        private static void RefreshCommandExecuted(object parameter)
        {
            // reload first reports
            var parameters = new PrintingTaskPVParametersEventArgs { DocumentRender = (parameter as DocumentRenderDataContext).DocumentRender };
            // Raised with a null sender so that the toolbar instance owning this render fills
            // parameters.PrintingTaskPVParameters through DoGetTaskParameters.
            _getTaskParameters(null, parameters);
            var taskParameters = parameters.PrintingTaskPVParameters;
            // The Geofolink diagnosis is not redrawn in place: its task is launched again and the
            // current preview window is closed.
            if (taskParameters.DocumentKind == DocumentKinds.GeofolinkDiagnosis)
            {
                // on relance le diagnostic geofolink
                TaskPVLauncherManager.ExecuteTaskPV(TaskPVRule.GeofolinkDiagId, null);
                // on ferme la fenetre de preview
                (parameter as DocumentRenderDataContext).UserControlInterop.Close();
            }
            else
            {
                // reload settings
                var settings = ServiceProviderHelper<ISettingsService>.Instance.LoadPrinting(PVContextLevel.Personal, out BusinessResult businessResult);
                // Only the printing-date flag is copied from the reloaded personal printing
                // settings; on a failed load the value already held in the parameters stays.
                if (settings != null && businessResult.IsSuccess)
                {
                    taskParameters.DocumentParameters.UniqueFieldsParameters.IsPrintingDateDisplayed = settings.IsPrintingDateDisplayed;
                }

                // reload maps and views
                if (taskParameters.DocumentParameters.AdditionalParameters is MapParameters mapParameters)
                {
                    // Saves the current sheet module for this map kind before the report is
                    // rebuilt.
                    Map.MapPrintingCommand.SaveCurrentSheetModule(mapParameters.MapKind);
                    // A filter-gripped map whose current map has been disposed cannot be redrawn,
                    // so the filter dialog is reopened instead and the preview refresh below is
                    // skipped.
                    if (mapParameters.ViewSettings.MapGripKind == Common.Map.MapGripKind.Filter && (taskParameters.LocalParameters as PrintingMapParameters).CurrentMap.IsDisposed)
                    {
                        ChangeFilterCommand_Executed(parameter);
                        return;
                    }
                }

                // update report with new values
                if (parameter is DocumentRenderDataContext dataContextPreview)
                {
                    (dataContextPreview.DocumentRender.RefreshPreviewCommand as DelegateCommand<object>).Execute(dataContextPreview.UserControlInterop);
                }
            }
        }
        #endregion RefreshCommand

        #region PrintCurrentPageCommand
        /// <summary>
        /// Like the other forwarding handlers, does nothing unless the parameter is a
        /// DocumentRenderDataContext.
        /// </summary>
        private static void PrintCurrentPageCommandExecuted(object parameter)
        {
            if (parameter is DocumentRenderDataContext dataContextPreview)
            {
                (dataContextPreview.DocumentRender.PrintCurrentPageOnPreviewCommand as DelegateCommand<object>).Execute(dataContextPreview.UserControlInterop);
            }
        }
        #endregion PrintCurrentPageCommand

        #region PrintCommand
        private static void PrintCommandExecuted(object parameter)
        {
            if (parameter is DocumentRenderDataContext dataContextPreview)
            {
                (dataContextPreview.DocumentRender.PrintAllPageOnPreviewCommand as DelegateCommand<object>).Execute(dataContextPreview.UserControlInterop);
            }
        }
        #endregion PrintCommand

        #region PDFCurrentPageCommand
        /// <summary>
        /// Exports only the current page; the export path is checked and corrected first so the
        /// export targets a folder that exists.
        /// </summary>
        private static void PDFCurrentPageCommandExecuted(object parameter)
        {
            if (parameter is DocumentRenderDataContext dataContextPreview)
            {
                CheckPath(dataContextPreview);
                (dataContextPreview.DocumentRender.PdfExportCurrentPageOnPreviewCommand as DelegateCommand<object>).Execute(dataContextPreview.UserControlInterop);
            }
        }
        #endregion PDFCurrentPageCommand

        #region PDFCommand
        /// <summary>
        /// Same path check as the current-page export, then all pages are exported.
        /// </summary>
        private static void PDFCommandExecuted(object parameter)
        {
            if (parameter is DocumentRenderDataContext dataContextPreview)
            {
                CheckPath(dataContextPreview);
                (dataContextPreview.DocumentRender.PdfExportAllPageOnPreviewCommand as DelegateCommand<object>).Execute(dataContextPreview.UserControlInterop);
            }
        }
        #endregion PDFCommand

        #region ChangeFilterCommand
        /// <summary>
        /// Reopens the selection step for the document's concepts with the stored selections and
        /// closes the preview when that step reports so.
        /// </summary>
        private static void ChangeFilterCommand_Executed(object parameter)
        {
            bool returnValue = false;
            // The parameter is cast with as and dereferenced directly, unlike the forwarding
            // handlers that check its type first.
            var parameters = new PrintingTaskPVParametersEventArgs { DocumentRender = (parameter as DocumentRenderDataContext).DocumentRender };
            _getTaskParameters(null, parameters);
            var taskParameters = parameters.PrintingTaskPVParameters;
            if (taskParameters != null && taskParameters.DocumentParameters != null && taskParameters.DocumentParameters.SelectedConceptDictionary != null)
            {
                // In a group preview that selects more than one concept, the Farm entry is removed
                // from the stored dictionary itself, so it is not asked again now or on later
                // filter changes.
                if (taskParameters.IsGrpPrintingPreview && taskParameters.DocumentParameters.SelectedConceptDictionary.Keys.Count > 1 && taskParameters.DocumentParameters.SelectedConceptDictionary.ContainsKey(ReportConceptKinds.Farm))
                {
                    taskParameters.DocumentParameters.SelectedConceptDictionary.Remove(ReportConceptKinds.Farm);
                }

                // Each remaining concept with selected ids opens its own dialog in turn, and
                // returnValue is overwritten on every pass.
                foreach (var selectedConceptParameters in taskParameters.DocumentParameters.SelectedConceptDictionary.Values)
                {
                    if (selectedConceptParameters != null && selectedConceptParameters.SelectedIds != null)
                    {
                        if (taskParameters.DocumentParameters.AdditionalParameters is MapParameters mapParameters)
                        {
                            // For map documents the map printing dialog is run with the stored
                            // ids, and a Cancel result sets returnValue to true.
                            returnValue = Map.MapPrintingCommand.Run(mapParameters.MapKind, mapParameters.ViewSettings.MapGripKind, selectedConceptParameters.SelectedIds) == DialogResult.Cancel;
                        }
                        else
                        {
                            // Each concept kind calls its own printing command with the task
                            // parameters, the stored ids and true as third argument; the bool it
                            // returns decides whether the preview closes.
                            switch (selectedConceptParameters.ReportConceptKind)
                            {
                                case ReportConceptKinds.Farm:
                                    returnValue = FarmPrintingCommand.Print(taskParameters, selectedConceptParameters.SelectedIds, true);
                                    break;

                                case ReportConceptKinds.Plot:
                                    returnValue = PlotPrintingCommand.Print(taskParameters, selectedConceptParameters.SelectedIds, true);
                                    break;

                                case ReportConceptKinds.ActionReality:
                                    returnValue = new ActionPrintingCommand().Print(taskParameters, selectedConceptParameters.SelectedIds, true);
                                    break;

                                case ReportConceptKinds.CadastralPlot:
                                    returnValue = CadastralPlotPrintingCommand.Print(taskParameters, selectedConceptParameters.SelectedIds, true);
                                    break;

                                case ReportConceptKinds.Supply:
                                    returnValue = SupplyPrintingCommand.Print(taskParameters, selectedConceptParameters.SelectedIds, true);
                                    break;

                                case ReportConceptKinds.Equipment:
                                    returnValue = EquipmentPrintingCommand.Print(taskParameters, selectedConceptParameters.SelectedIds, true);
                                    break;

                                case ReportConceptKinds.FarmLabor:
                                    returnValue = FarmLaborPrintingCommand.Print(taskParameters, selectedConceptParameters.SelectedIds, true);
                                    break;

                                case ReportConceptKinds.FertilizerDeliveryNote:
                                    returnValue = FertilizerDeliveryNotePrintingCommand.Print(taskParameters, selectedConceptParameters.SelectedIds, true);
                                    break;

                                case ReportConceptKinds.SpreadingUnit:
                                    returnValue = SpreadingUnitPrintingCommand.Print(taskParameters, selectedConceptParameters.SelectedIds, true);
                                    break;

                                case ReportConceptKinds.Harvest:
                                    // Harvest has no Print helper of its own here and goes through
                                    // the sale report form below.
                                    returnValue = PrintReportConceptKindsHarvest(taskParameters, selectedConceptParameters);
                                    break;

                                // Unlisted concept kinds open nothing and leave the preview open.
                                default:
                                    returnValue = false;
                                    break;
                            }
                        }

                        // Closing is done per concept, inside the loop, right after the dialog
                        // that returned true.
                        if (returnValue)
                        {
                            (parameter as DocumentRenderDataContext).UserControlInterop.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Print ReportConceptKinds.Harvest
        /// </summary>
        /// <param name="taskParameters">TaskParameters</param>
        /// <param name="selectedConceptParameters">SelectedConceptParameters</param>
        /// <returns>true to close</returns>
        private static bool PrintReportConceptKindsHarvest(PrintingTaskPVParameters taskParameters, SelectedConceptParameters selectedConceptParameters)
        {
            // Shows the sale report form for the selected harvest ids and returns true only when
            // the user chose to print.
            bool returnValue = false;
            // Only the farm ids and harvest year are copied from the document's default filter; no
            // other filter values go to the form.
            var filter = new Common.Harvest.HarvestFilter
            {
                DefaultFilterSettings = new DefaultFilterSettings
                {
                    FarmIds = taskParameters.DocumentParameters.DefaultFilterSettings.FarmIds,
                    HarvestYearId = taskParameters.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                },
            };
            var parameters = new DocumentPrintingParameters
            {
                SelectedIds = selectedConceptParameters.SelectedIds,
                DocumentCode = taskParameters.DocumentCode,
                InputFilter = filter,
            };
            // The form layout is loaded for the xHarvestForm id at the current setting mode.
            var formatFilter = new FormatFilter { PVContextLevel = PVContextManager.CurrentSettingMode, IdForm = "xHarvestForm" };
            var format = ServiceProviderHelper<IFormatService>.Instance.LoadFormat(formatFilter, out BusinessResult businessResult);
            // The using block disposes the form once the modal dialog has closed and its result
            // has been read.
            using (var saleReportPrintingFormProxy = new SaleReportPrintingForm(format, filter.DefaultFilterSettings))
            {
                saleReportPrintingFormProxy.ShowDialog(parameters);
                // Returns true only when the form's module has parameters and the chosen kind is
                // Printing; a closed dialog or any other kind returns false.
                if (saleReportPrintingFormProxy.Module.Param != null && saleReportPrintingFormProxy.Module.Param.PrintingKind == PrintingKinds.Printing)
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }
        #endregion ChangeFilterCommand

        #region ZoomPageCommand
        /// <summary>
        /// Forwards to the render's whole-page zoom for this preview.
        /// </summary>
        private static void ZoomPageExecuted(object parameter)
        {
            if (parameter is DocumentRenderDataContext dataContextPreview)
            {
                (dataContextPreview.DocumentRender.ZoomPageOnPreviewCommand as DelegateCommand<object>).Execute(dataContextPreview.UserControlInterop);
            }
        }
        #endregion ZoomPageCommand

        #region ZoomFullWidthCommand
        /// <summary>
        /// Forwards to the render's full-width zoom for this preview.
        /// </summary>
        private static void ZoomFullWidthExecuted(object parameter)
        {
            if (parameter is DocumentRenderDataContext dataContextPreview)
            {
                (dataContextPreview.DocumentRender.ZoomFullWidthOnPreviewCommand as DelegateCommand<object>).Execute(dataContextPreview.UserControlInterop);
            }
        }
        #endregion ZoomFullWidthCommand

        #region ZoomRealSizeCommand
        /// <summary>
        /// Forwards to the render's real-size zoom for this preview.
        /// </summary>
        private static void ZoomRealSizeExecuted(object parameter)
        {
            if (parameter is DocumentRenderDataContext dataContextPreview)
            {
                (dataContextPreview.DocumentRender.ZoomRealSizeOnPreviewCommand as DelegateCommand<object>).Execute(dataContextPreview.UserControlInterop);
            }
        }
        #endregion ZoomRealSizeCommand

        #region ShowIsletInputCommand
        /// <summary>
        /// Ignores the preview context and shows the islet input form through its shared form
        /// proxy.
        /// </summary>
        private static void ShowIsletInputCommand_Execute(object parameter)
        {
            UIFormProxy<InputIsletFormProxy>.Instance.Show();
        }
        #endregion ShowIsletInputCommand

        #region ShowPlotInputCommand
        /// <summary>
        /// Ignores the preview context and shows the plot input form through its shared form proxy.
        /// </summary>
        private static void ShowPlotInputCommand_Execute(object parameter)
        {
            UIFormProxy<InputPlotFormProxy>.Instance.Show();
        }
        #endregion ShowPlotInputCommand

        #endregion

        #region Variables

        /// <summary>
        /// Set only by the parameterized constructor; DoGetTaskParameters compares its
        /// DocumentRender with the one asked for.
        /// </summary>
        private PrintingTaskPVParameters _taskParameters;

        /// <summary>
        /// Shared by all instances; static handlers raise it to find per-preview parameters, and
        /// instances join in the constructor and leave in MyHosterClosed.
        /// </summary>
        private static EventHandler<PrintingTaskPVParametersEventArgs> _getTaskParameters;
        #endregion
    }
}
