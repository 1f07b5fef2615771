using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using Lanlavik.Data;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.IO;
using Lanlavik.Reporting.Rendering;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Core.Printing.Map;
using Lanlavik.Windows;
using Lanlavik;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Core;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Classe de gestion de l'impression PV.
    /// </summary>
    public class DocumentPrintingManager : ITaskPVManager
    {
        /// <summary>
        /// Paramètres de document.
        /// </summary>
        private DocumentParametersBase _documentParameters;

        /// <summary>
        /// Contexte de données chargé.
        /// </summary>
        private ReportDataContextBase _context;

        /// <summary>
        /// Paramètres d'export.
        /// </summary>
        private ExportSettings _exportSettings;

        /// <summary>
        /// Paramètres d'impression.
        /// </summary>
        private PrinterSettings _printerSettings;

        /// <summary>
        /// Titre du document.
        /// </summary>
        private string _documentRenderTitle;

        /// <summary>
        /// Chemin d'exportation vers un PDF.
        /// </summary>
        private string _defaultPdfDirectoryPath;

        /// <summary>
        /// Obtient ou définit les paramètres de document.
        /// </summary>
        /// <value>
        /// Paramètres de document.
        /// </value>
        public DocumentParametersBase DocumentParameters
        {
            get { return _documentParameters; }
            set { _documentParameters = value; }
        }

        /// <summary>
        /// Obtient ou définit le contexte de données chargé.
        /// </summary>
        /// <value>
        /// Contexte de données chargé.
        /// </value>
        public ReportDataContextBase Context
        {
            get { return _context; }
            set { _context = value; }
        }

        /// <summary>
        /// Obtient ou définit les paramètres d'export.
        /// </summary>
        /// <value>
        /// Paramètres d'export.
        /// </value>
        public ExportSettings ExportSettings
        {
            get { return _exportSettings; }
            set { _exportSettings = value; }
        }

        /// <summary>
        /// Obtient ou définit les paramètres d'impression.
        /// </summary>
        /// <value>
        /// Paramètres d'impression.
        /// </value>
        public PrinterSettings PrinterSettings
        {
            get { return _printerSettings; }
            set { _printerSettings = value; }
        }

        /// <summary>
        /// Obtient ou définit le titre du document.
        /// </summary>
        /// <value>
        /// Titre du document.
        /// </value>
        public string DocumentRenderTitle
        {
            get { return _documentRenderTitle; }
            set { _documentRenderTitle = value; }
        }

        /// <summary>
        /// Obtient ou définit le chemin d'export vers un PDF.
        /// </summary>
        /// <value>
        /// Chemin d'export.
        /// </value>
        public string DefaultPdfDirectoryPath
        {
            get { return _defaultPdfDirectoryPath; }
            set { _defaultPdfDirectoryPath = value; }
        }

        /// <summary>
        /// Gestionnaire d'impression.
        /// </summary>
        public DocumentPrintingManager()
        {
        }

        /// <summary>
        /// Fabrique un exécuteur d'impression.
        /// </summary>
        /// <param name="parameters">Paramètres d'exécution de tâche.</param>
        /// <returns>Une tâche exécutée par le serveur.</returns>
        private DocumentPrintingBase DocumentPrintFactory(PrintingTaskPVParameters parameters)
        {
            return new DocumentServerPrinting() { DocumentParameters = parameters.DocumentParameters, LocalParameters = parameters.LocalParameters, ExportSettings = ExportSettings };
        }

        /// <summary>
        /// Exécution d'un impression.
        /// </summary>
        /// <param name="taskPVInstance">Instance de tâche.</param>
        /// <param name="parameters">Paramètres d'exécution.</param>
        /// <param name="businessResult">Résultat des contrôles métier.</param>
        public void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
        {
            // The cast throws InvalidCastException when parameters is not a
            // PrintingTaskPVParameters, and that happens before the try, so no metric is logged
            // for it.
            var taskParameters = (PrintingTaskPVParameters)parameters;
            // The stopwatch covers settings loading as well as rendering, so the metric reports
            // the whole task duration, failures included.
            var taskManagerChrono = Stopwatch.StartNew();
            try
            {
                // Préparation des paramètres d'impressions.
                InitPrinterSettings(taskParameters);

                // When the business checks have already failed, nothing is printed, but the
                // finally block still logs the metric with IsSuccess false.
                if (businessResult.IsSuccess)
                {
                    using (DocumentPrintingBase printingTask = this.DocumentPrintFactory(taskParameters))
                    {
                        // During a PDF import no wait dialog is raised, here or later when the
                        // document package is requested.
                        printingTask.IsWaitPDFImport = !taskParameters.IsPDFImport;
                        printingTask.IsAsync = taskParameters.IsAsync;

                        // A wait dialog is only shown for interactive, synchronous runs;
                        // asynchronous runs go through a service host with no user in front of it.
                        if (!taskParameters.IsPDFImport && !taskParameters.IsAsync)
                        #region start wait
                        {
                            // start wait chrono
                            printingTask.Wait.Start(WaitDialogMode.Simple, WaitOptions.Default, 100, string.Empty, Lanlavik.ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.InProgress"));
                        }
                        #endregion start wait
                        try
                        {
                            // Only the PDF branch merges its result into businessResult; preview
                            // and printer report problems through exceptions alone.
                            switch (taskParameters.PrintingKind)
                            {
                                case PrintingKinds.Preview:
                                    printingTask.PreviewDocument(PrinterSettings, DocumentRenderTitle, DefaultPdfDirectoryPath, taskParameters);
                                    break;

                                case PrintingKinds.PDF:
                                    // Export PDF.
                                    businessResult.Merge(printingTask.ExportToPdfDocument(PrinterSettings, taskParameters));
                                    break;

                                case PrintingKinds.Printer:
                                    // Impression physique.
                                    printingTask.PrintDocument(PrinterSettings, taskParameters.DocumentName);
                                    break;
                                default:
                                    // A new PrintingKinds value must get a case here, otherwise
                                    // every task of that kind fails at this point.
                                    throw new NotImplementedException();
                            }
                        }
                        finally
                        {
                            // stop wait chrono
                            if (printingTask.Wait.Active)
                            {
                                // The dialog is stopped in finally so that it never stays on
                                // screen after an exception raised while rendering.
                                printingTask.Wait.Stop();
                            }
                            // Si une alerte est intercepté et que l'impression doit s'effectuer en asynchrone avec windows service host,
                            // on affiche pas le message. Il est remonté dans le log associé à l'exécution de la tâche.
                            if (businessResult.HasViolations() && !taskParameters.IsAsync)
                            {
                                DialogBox.Warning(businessResult.GetAllViolationMessages());
                            }
                        }
                    }
                }
             }
            finally
            {
                // Metrics are always sent, even when an exception is propagating from the printing
                // code.
                LogInAppInsight(taskManagerChrono, taskParameters, businessResult);
            }
        }

        /// <summary>
        /// Sends one timing metric per run. Its name is built from the current form and the
        /// document, and its properties describe the selection and the outcome.
        /// </summary>
        private static void LogInAppInsight(Stopwatch chrono, PrintingTaskPVParameters taskParameters, BusinessResult br)
        {
            chrono.Stop();
            var trace = new TraceMetricParameters();
            trace.SetProperty("PrintingDestination", taskParameters.PrintingDestination.ToString());
            trace.SetProperty("PrintingAssembly", taskParameters.PrintingAssembly.ToString());
            trace.SetProperty("PrintingKind", taskParameters.PrintingKind.ToString());
            trace.SetProperty("DocumentName", taskParameters.DocumentName ?? "");
            trace.SetProperty("FileName", taskParameters.FileName ?? "");
            foreach (var selection in taskParameters.DocumentParameters.SelectedConceptDictionary)
            {
                // Each selection that has ids becomes a property, for example key "Parcel" with 3
                // ids gives "NbOfParcel" = "3".
                if (selection.Value.SelectedIds != null) trace.SetProperty("NbOf" + selection.Key, selection.Value.SelectedIds.Count.ToString(CultureInfo.InvariantCulture));
            }
            
            trace.SetProperty("NbOfDocument", taskParameters.DocumentParameters.DocumentIds.Count.ToString(CultureInfo.InvariantCulture));
            // GroupBySheet is written as "0" and every other assembly mode as "1".
            trace.SetProperty("IsGrouped", taskParameters.PrintingAssembly == PrintingAssembly.GroupBySheet ? "0" : "1");
            var ids = new System.Text.StringBuilder();
            foreach (var id in taskParameters.DocumentParameters.DocumentIds)
            {
                // Ids are joined with a trailing separator, so ids 4 and 9 give "4;9;".
                ids.Append(id.ToString()).Append(";");
            }
            trace.SetProperty("DocumentIds", ids.ToString());
            trace.SetProperty("IsSuccess", br.IsSuccess.ToString(CultureInfo.InvariantCulture));
            if (!br.IsSuccess)
            {
                trace.SetProperty("BrViolations", br.GetAllViolationMessages());
            }
            
            // consolidation
            var name = "PV_DocumentPrintingManagerExecution";
            if (Lanlavik.Windows.Host.UIManager.Instance.CurrentForm != null)
            {
                // Only the last dot-separated part of the form's ToString is kept, so
                // "A.B.SprayForm" adds " SprayForm" to the name.
                var splitted = Lanlavik.Windows.Host.UIManager.Instance.CurrentForm.ToString().Split('.');
                if (splitted.Length > 0)
                {
                    name += " " + splitted[splitted.Length - 1];
                }
            }
            if (taskParameters.DocumentName != null)
            {
                name += " " + taskParameters.DocumentName;
            }

            Lanlavik.Diagnostics.Trace.TrackMetric(name, chrono.Elapsed.TotalSeconds, trace);
        }

        /// <summary>
        /// Fills PrinterSettings, ExportSettings, DocumentRenderTitle and DefaultPdfDirectoryPath.
        /// Execute reads all of them afterwards, so this has to run first.
        /// </summary>
        private void InitPrinterSettings(PrintingTaskPVParameters taskParameters)
        {
            #region Imprimantes
            string pdfLastPath = null;
            // For a PDF import the saved printer configuration is never loaded and PrinterSettings
            // is not assigned here.
            if (!taskParameters.IsPDFImport)
            {
                // Chargement des paramètres d'impression d'impression du niveau courant.
                var printingConfigRequest = new PrintingConfigParametersBase { Level = PVContextManager.CurrentSettingMode, InStream = new MemoryStream() };
                var printingConfigReponse = ServiceInstanceHelper.ReportingService.LoadPrintingConfig(printingConfigRequest);
                // calcul des paramètres d'impression
                var stream = new MemoryStream();
                if (printingConfigReponse != null)
                {
                    printingConfigReponse.Stream.CopyStream(stream);
                    // The copy leaves the position at the end; PrinterSettings reads from the start,
                    // so the stream is rewound first.
                    stream.Seek(0, SeekOrigin.Begin);
                    pdfLastPath = printingConfigReponse.LastPdfPath;
                    // An empty stored configuration gives default printer settings.
                    PrinterSettings = stream.Length == 0 ? new PrinterSettings() : new PrinterSettings(stream);
                    printingConfigReponse.Stream.Close();
                    printingConfigReponse.Dispose();
                }
                else
                {
                    // Initialisation classique
                    PrinterSettings = new PrinterSettings();
                }

                printingConfigRequest.InStream.Close();
                stream.Close();
                stream.Dispose();
            }
            #endregion Imprimantes

            #region Exports
            // Chemin en destinatoin du PDF qui est généré.
            ExportSettings = new ExportSettings();
            #endregion Exports

            #region Paramètres d'export.
            // Titre de document.
            string title;
            if (taskParameters.FileName != null)
            {
                title = taskParameters.FileName;
            }
            else
            {
                // A timestamp is added when no file name is given, for example
                // "Sheet_20240105143012.pdf"; it changes every second.
                title = taskParameters.DocumentName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".pdf";
            }

            DocumentRenderTitle = title;

            // Export.

            string directoryPath;

            //Logique d'initialisation du répertoire d'export.
            //Pour le cas d'un export par l'intermédiaire d'un Windows Service Host.
            if (!taskParameters.IsPDFImport)
            {
                directoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                // The last used PDF folder is only reused when its drive root still exists;
                // otherwise the Documents folder is used.
                if (!string.IsNullOrEmpty(pdfLastPath) && Directory.Exists(Path.GetPathRoot(pdfLastPath)))
                {
                    directoryPath = pdfLastPath;
                }
            }
            //pour le cas d'une IPP Serveurs pas configurée PDF ou avec valeur erronée en base de données.
            else if (taskParameters.ExportDirectory.IsNullOrEmpty())
            {
                // When an import has no export directory, a fresh temporary directory is created.
                directoryPath = DirectoryHelper.CreateUniqueTempDirectory();
            }
            //Cas standards.
            else
            {
                directoryPath = taskParameters.ExportDirectory;
            }

            // The stored default path keeps its original form; only the local copy gets a trailing
            // backslash.
            DefaultPdfDirectoryPath = directoryPath;

            // A separator is added so the directory and the title join into a valid path, for
            // example "C:\Out" becomes "C:\Out\".
            if (!string.IsNullOrEmpty(directoryPath) && !directoryPath.Substring(directoryPath.Length - 1).Contains("\\")) directoryPath += "\\";

            // Supprimer les caractères interdits dans le titre
            title = System.Text.RegularExpressions.Regex.Replace(title, @"[\\\/?:*""><|]+", " ", System.Text.RegularExpressions.RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

            ExportSettings.ExportPdfSettings.ExportFilePath = directoryPath + title;
            #endregion Paramètres d'export.
        }
    }
}
