/*
 * Drives one DocumentRender through three paths: interactive preview, direct printing, and PDF
 * export with an optional SFTP upload. Each path first adds the subclass's BuildBehavior results
 * to the render's RequestBehaviors, then sets printer and PDF options and runs the render.
 * Afterwards CleanupBehaviors disposes and clears those behaviors. Printing, export and batch
 * previews clean up in a finally block, while a non-batch preview leaves cleanup to HosterClosed.
 * The render is created in the constructor, is owned by this instance and is released through
 * Dispose.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Rendering;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Classe de base permettant la prévisualisation de documents pilottés par DocumentRender
    /// </summary>
    internal abstract class DocumentPrintingBase : IDisposable
    {
        #region Properties

        /// <summary>
        /// Set to null by Dispose, so every later call that dereferences it with the null-forgiving
        /// operator throws; callers must not use the instance after disposal.
        /// </summary>
        private DocumentRender? _documentRender;
        /// <summary>
        /// Construit les comportements de requête à appliquer au rendu du document
        /// </summary>
        protected abstract List<IRequestBehavior> BuildBehavior();

        /// <summary>
        /// Created lazily on first read of Wait and reused after that.
        /// </summary>
        private PrintingWait? _wait;
        public PrintingWait Wait
        {
            get
            {
                _wait ??= new PrintingWait();
                return _wait;
            }
        }

        /// <summary>
        /// <para>Allows waiting for the import of the PDF in the application to finish before continuing</para>
        /// <para>Useful to change certain performance features in the print preview</para>
        /// </summary>
        public bool IsWaitPDFImport { get; set; }

        /// <summary>
        /// <para>Allows executing the printing of the PDF asynchronously (thus without waiting for the print action to be completed to continue the application)</para>
        /// <para>Useful to change certain performance features in the print preview</para>
        /// </summary>
        public bool IsAsync { get; set; }

        /// <summary>
        /// Propriété permettant de manipuler les options de l'export PDF
        /// </summary>
        public ExportSettings? ExportSettings { get; set; }

        /// <summary>
        /// Assigned by PreviewDocument before the toolbar handler is subscribed, because that
        /// handler dereferences it without a null check.
        /// </summary>
        public PrintingTaskPVParameters? TaskParameters { get; set; }

        #endregion Properties

        #region Constructors

        public DocumentPrintingBase()
        {
            // The single render reused by every preview, print and export call on this instance;
            // behaviors are added to it per call and cleared afterwards.
            _documentRender = new DocumentRender();
        }

        ~DocumentPrintingBase()
        {
            // The finalizer passes false, so the render is not disposed here, only dropped, since
            // it may already have been finalized itself.
            Dispose(false);
        }

        #endregion Constructors

        /// <summary>
        /// Méthode de libération des ressources du documentRender
        /// </summary>
        /// <param name="disposing"><value>bool</value></param>
        public virtual void Dispose(bool disposing)
        {
            // The null check makes repeated Dispose calls harmless, because the first call nulls
            // the field.
            if (_documentRender != null)
            {
                if (disposing)
                {
                    _documentRender.Dispose();
                }
                _documentRender = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The render has already been released, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Returns true only when the additional parameters are MapParameters with at least one
        /// Local sheet. For example, three sheets with one Local gives Low JPEG quality, while any
        /// other parameter type or a sheet list without Local entries gives None.
        /// </summary>
        private static bool ShouldJpegCompressPdf(DocumentParametersBase docParameters)
        {
            if (docParameters.AdditionalParameters is not MapParameters mapParameters)
            {
                return false;
            }
            return mapParameters.Sheets.Any(item => item.Kind == SheetBusinessKindKind.Local);
        }

        /// <summary>
        /// Prévisualiser le document renseigné
        /// </summary>
        /// <param name="printerSettings">Paramètre d'impression</param>
        /// <param name="documentRenderTitle">Titre document render</param>
        /// <param name="defaultPdfDirectoryPath">Chemin par défaut des exports pdf</param>
        /// <param name="taskParameters">Paramètres de la tâche d'édition</param>
        public void PreviewDocument(PrinterSettings printerSettings, string documentRenderTitle, string defaultPdfDirectoryPath, PrintingTaskPVParameters taskParameters)
        {
            // Batch previews run modally and clean up immediately; other previews stay open and
            // clean up when their host closes.
            bool isBatch = false;
            if (taskParameters.DocumentKind is DocumentKinds.Batch)
            {
                isBatch = true;
            }

            // Each call adds a fresh set of behaviors; only CleanupBehaviors removes them.
            foreach (IRequestBehavior item in this.BuildBehavior())
            {
                _documentRender!.RequestBehaviors.Add(item);
            }

            try
            {
                // Preview export options are configured only when PDF export settings were
                // supplied; otherwise the render keeps its own defaults.
                if (ExportSettings != null && ExportSettings.ExportPdfSettings != null)
                {
                    _documentRender!.PreviewSettings.ExportPdfSettings.ExportFilePath = this.ExportSettings.ExportPdfSettings.ExportFilePath;
                    _documentRender.PreviewSettings.ExportPdfSettings.MustShowFileSaveDialogInPreview = true;
                    _documentRender.PreviewSettings.ShowExportToPdfActions = true;
                    _documentRender.PreviewSettings.ExportPdfSettings.PdfNorme = PdfNorme.Standard_PDF;
                    _documentRender.PreviewSettings.ExportPdfSettings.PdfFontMode = PdfFontMode.Standard;
                    _documentRender.PreviewSettings.ExportPdfSettings.JpegQuality = ShouldJpegCompressPdf(taskParameters.DocumentParameters) ? JpegQuality.Low : JpegQuality.None;
                }

                _documentRender!.RenderSettings.PrinterSettings = printerSettings;
                _documentRender.RenderSettings.DocumentRenderTitle = documentRenderTitle;
                _documentRender.PreviewSettings.PreviewTitle = taskParameters.DocumentName;

                // Hands the render to the task parameters, which the toolbar action built from
                // TaskParameters receives.
                taskParameters.DocumentRender = _documentRender;

                this.TaskParameters = taskParameters;

                // Subscriptions must happen before Show or ShowDialog so that the render can raise
                // these events during display.
                _documentRender.PreviewSettings.ContextualToolBarInitializing += this.PreviewSettings_ContextualToolBarInitializing;
                _documentRender.PreviewSettings.RenderRefreshShow += this.PreviewSettings_RenderRefreshShow;

                if (isBatch)
                {
                    _documentRender.ShowDialog();
                }
                else
                {
                    // A non-batch preview is not cleaned up in the finally block below, so this
                    // callback is the point where its behaviors get released.
                    _documentRender.HosterClosed = this.HosterClosed;
                    _documentRender.Show();
                }

                // Reads the export path as it stands after display; with the save dialog enabled
                // above, it may differ from the path set before. Only its directory is compared
                // with the default.
                var lastDirectoryPathExported = new System.IO.FileInfo(_documentRender.PreviewSettings.ExportPdfSettings.ExportFilePath).DirectoryName;

                if (lastDirectoryPathExported != defaultPdfDirectoryPath)
                {
                    // Persists the new directory at user level so later exports start from it;
                    // nothing is saved when it matches the default.
                    ServiceProviderHelper<IReportingService>.Instance.SavePdfSettings(new SavePdfSettingsParameters
                    {
                        LastPdfPath = lastDirectoryPathExported,
                        Level = Common.Settings.PVContextLevel.ByUser
                    });
                }
            }
            finally
            {
                if (isBatch)
                {
                    // ShowDialog has returned by this point, so the behaviors are no longer
                    // needed. This also runs when the preview throws.
                    CleanupBehaviors(_documentRender!.RequestBehaviors);
                }
            }
        }

        protected void HosterClosed(DocumentRender documentRenderOfHoster)
        {
            // While a preview refresh is running, the behaviors are left attached so the refresh
            // can still use them.
            if (!documentRenderOfHoster.RefreshPreviewExecuting)
            {
                CleanupBehaviors(documentRenderOfHoster.RequestBehaviors);
            }
        }

        /// <summary>
        /// Disposes the behaviors that implement IDisposable, then empties the collection so the
        /// next call starts with none.
        /// </summary>
        private static void CleanupBehaviors(ICollection<IRequestBehavior> behaviors)
        {
            foreach (IRequestBehavior behavior in behaviors)
            {
                if (behavior is IDisposable d)
                {
                    d.Dispose();
                }
            }

            behaviors.Clear();
        }


        private void PreviewSettings_RenderRefreshShow(object? sender, RenderRefreshShowEventArgs e)
        {
            // Lets every refresh requested from the preview go ahead.
            e.CancelRefresh = false;
        }

        private void PreviewSettings_ContextualToolBarInitializing(object? sender, ContextualToolBarEventArgs e)
        {
            // Builds the contextual toolbar from the task parameters stored by PreviewDocument.
            var printingPreviewToolBarAction = new PrintingPreviewToolBarAction(this.TaskParameters!);
            e.ContextualTab = (ToolBarContextualTabGroupAction)printingPreviewToolBarAction;
        }

        /// <summary>
        /// Imprimer le document renseigné
        /// </summary>
        /// <param name="printerSettings">Paramètre d'impression</param>
        /// <param name="documentName">Nom du document généré</param>
        public void PrintDocument(PrinterSettings printerSettings, string documentName)
        {
            foreach (IRequestBehavior item in this.BuildBehavior())
            {
                _documentRender!.RequestBehaviors.Add(item);
            }

            try
            {
                _documentRender!.RenderSettings.PrinterSettings = printerSettings;
                // Appends a culture-independent year, month and day stamp with no separators, so
                // "Plan" becomes "Plan_" followed by eight digits.
                _documentRender.RenderSettings.DocumentRenderTitle = documentName + "_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                _documentRender.Print();
            }
            finally
            {
                // Print cleanup always runs here, whether printing succeeds or throws.
                CleanupBehaviors(_documentRender!.RequestBehaviors);
            }
        }

        /// <summary>
        /// Exporter le document renseigné en PDF
        /// </summary>
        /// <param name="printerSettings">Paramètre d'impression</param>
        /// <param name="taskParameters">Paramètres de la tâche d'édition</param>
        /// <returns>Résultat de l'export</returns>
        public BusinessResult ExportToPdfDocument(PrinterSettings? printerSettings, PrintingTaskPVParameters taskParameters)
        {
            var result = new BusinessResult();
            foreach (IRequestBehavior item in this.BuildBehavior())
            {
                _documentRender!.RequestBehaviors.Add(item);
            }

            try
            {
                //Mise à jour des paramètres de l'imprimante si l'export est différé mais que l'on part sur une impression
                if (!this.IsTaskPrinting() && printerSettings != null)
                {
                    _documentRender!.RenderSettings.PrinterSettings = printerSettings;
                }

                // ExportSettings itself must be non-null here; without ExportPdfSettings nothing
                // is exported, and the returned result is empty.
                if (this.ExportSettings!.ExportPdfSettings != null)
                {
                    _documentRender!.ExportSettings.ExportPdfSettings.ExportFilePath = this.ExportSettings.ExportPdfSettings.ExportFilePath;
                    _documentRender.ExportSettings.ExportPdfSettings.PdfNorme = PdfNorme.Standard_PDF;
                    _documentRender.ExportSettings.ExportPdfSettings.PdfFontMode = PdfFontMode.Standard;
                    _documentRender.ExportSettings.ExportPdfSettings.JpegQuality = ShouldJpegCompressPdf(taskParameters.DocumentParameters) ? JpegQuality.Low : JpegQuality.None;
                    // Export and upload outcomes go into one result, so the IsSuccess check below
                    // covers both steps.
                    result.Merge(_documentRender.ExportToPdf());

                    if (taskParameters.SFTPSettings != null)
                    {
                        var connexionInfo = SFTPHelper.GetConnectionInfo(taskParameters.SFTPSettings);
                        result.Merge(SFTPHelper.UploadFiles(connexionInfo, this.ExportSettings.ExportPdfSettings.ExportFilePath, taskParameters.SFTPSettings.UploadDirectory, false));

                        //Suppression du fichier du poste si l'upload s'est bien passé
                        if (result.IsSuccess)
                        {
                            // The local file is removed only when the merged result succeeded;
                            // after a failed export or upload it stays on disk.
                            PVFileHelper.DeleteFileIfExists(new System.IO.FileInfo(this.ExportSettings.ExportPdfSettings.ExportFilePath));
                        }
                    }
                }
            }
            finally
            {
                CleanupBehaviors(_documentRender!.RequestBehaviors);
            }

            return result;
        }

        private bool IsTaskPrinting()
        {
            // True when the export runs asynchronously or does not wait for the PDF import; for
            // example, IsAsync false with IsWaitPDFImport false still returns true.
            return this.IsAsync || !IsWaitPDFImport;
        }
    }
}
