// Stand-in for Lanlavik.Reporting.Rendering.DocumentRender: the client's rendering of a document, shown in a preview, printed or
// exported to PDF. The layout of the reports is not rendered here: a rendering takes the document's data through the request
// behaviours (InitializeDocument, the packages of the partial-package behaviours, FinalizeDocument) and keeps the packages; the
// export writes them (DocumentPackage.ToStream) to the export file; the preview raises the preview's events and stays open until
// Close, which calls HosterClosed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

namespace Lanlavik.Reporting.Rendering
{
    public class DocumentRender : IDisposable
    {
        /// <summary>The behaviours the document's requests go to, in order.</summary>
        public ICollection<IRequestBehavior> RequestBehaviors { get; } = new List<IRequestBehavior>();

        /// <summary>The printer and the title of the rendering.</summary>
        public RenderSettings RenderSettings { get; } = new RenderSettings();

        /// <summary>The preview's title, export and events.</summary>
        public PreviewSettings PreviewSettings { get; } = new PreviewSettings();

        /// <summary>The export done by <see cref="ExportToPdf"/>.</summary>
        public ExportSettings ExportSettings { get; } = new ExportSettings();

        /// <summary>What the preview's controls are bound to.</summary>
        public DocumentRenderDataContext DataContext => _dataContext ?? (_dataContext = new DocumentRenderDataContext(this));

        private DocumentRenderDataContext _dataContext;

        /// <summary>Called with the render when its preview closes.</summary>
        public HosterClosed HosterClosed { get; set; }

        /// <summary>How the preview fits its pages.</summary>
        public PreviewZoom Zoom { get; private set; } = PreviewZoom.Page;

        /// <summary>The preview's commands (their parameter is the control hosting the preview): render again, print or
        /// export to PDF (the page shown or all pages: the stand-in renders the whole document), fit the page, the width
        /// or the real size.</summary>
        public ICommand RefreshPreviewCommand => _refreshPreviewCommand ?? (_refreshPreviewCommand = new DelegateCommand<object>(_ => RefreshPreview()));

        public ICommand PrintCurrentPageOnPreviewCommand => _printCurrentPageCommand ?? (_printCurrentPageCommand = new DelegateCommand<object>(_ => Print()));

        public ICommand PrintAllPageOnPreviewCommand => _printAllPageCommand ?? (_printAllPageCommand = new DelegateCommand<object>(_ => Print()));

        public ICommand PdfExportCurrentPageOnPreviewCommand => _pdfExportCurrentPageCommand ?? (_pdfExportCurrentPageCommand = new DelegateCommand<object>(_ => ExportPreviewToPdf()));

        public ICommand PdfExportAllPageOnPreviewCommand => _pdfExportAllPageCommand ?? (_pdfExportAllPageCommand = new DelegateCommand<object>(_ => ExportPreviewToPdf()));

        public ICommand ZoomPageOnPreviewCommand => _zoomPageCommand ?? (_zoomPageCommand = new DelegateCommand<object>(_ => Zoom = PreviewZoom.Page));

        public ICommand ZoomFullWidthOnPreviewCommand => _zoomFullWidthCommand ?? (_zoomFullWidthCommand = new DelegateCommand<object>(_ => Zoom = PreviewZoom.FullWidth));

        public ICommand ZoomRealSizeOnPreviewCommand => _zoomRealSizeCommand ?? (_zoomRealSizeCommand = new DelegateCommand<object>(_ => Zoom = PreviewZoom.RealSize));

        private ICommand _refreshPreviewCommand, _printCurrentPageCommand, _printAllPageCommand, _pdfExportCurrentPageCommand,
            _pdfExportAllPageCommand, _zoomPageCommand, _zoomFullWidthCommand, _zoomRealSizeCommand;

        /// <summary>Exports from the preview: to the file of the preview's export settings.</summary>
        private BusinessResult ExportPreviewToPdf()
        {
            ExportSettings.ExportPdfSettings = PreviewSettings.ExportPdfSettings;
            return ExportToPdf();
        }

        /// <summary>Whether a refresh of the preview is running.</summary>
        public bool RefreshPreviewExecuting { get; private set; }

        /// <summary>Whether the preview is open.</summary>
        public bool IsShown { get; private set; }

        /// <summary>The packages of the last rendering, in the order they came.</summary>
        public List<DocumentPackage> Packages { get; } = new List<DocumentPackage>();

        /// <summary>Opens the preview: the contextual tab is asked for, the document rendered; the preview stays open until
        /// <see cref="Close"/>.</summary>
        public void Show()
        {
            PreviewSettings.OnContextualToolBarInitializing(new ContextualToolBarEventArgs());
            Render();
            IsShown = true;
        }

        /// <summary>Opens the preview as a dialog: rendered, then closed when the call returns.</summary>
        public void ShowDialog()
        {
            Show();
            Close();
        }

        /// <summary>Renders the document again while the preview is open, unless a handler of the preview's
        /// RenderRefreshShow cancels it.</summary>
        public void RefreshPreview()
        {
            var e = new RenderRefreshShowEventArgs();
            PreviewSettings.OnRenderRefreshShow(e);
            if (e.CancelRefresh)
            {
                return;
            }
            RefreshPreviewExecuting = true;
            try
            {
                Render();
            }
            finally
            {
                RefreshPreviewExecuting = false;
            }
        }

        /// <summary>Closes the preview and tells <see cref="HosterClosed"/>.</summary>
        public void Close()
        {
            if (!IsShown)
            {
                return;
            }
            IsShown = false;
            HosterClosed?.Invoke(this);
        }

        /// <summary>Renders the document for the printer of the render settings.</summary>
        public void Print()
        {
            Render();
        }

        /// <summary>Renders the document and writes it to the export file of <see cref="ExportSettings"/>; a failure to
        /// write is given back as an error.</summary>
        public BusinessResult ExportToPdf()
        {
            var result = new BusinessResult();
            Render();
            string path = ExportSettings.ExportPdfSettings.ExportFilePath;
            if (string.IsNullOrEmpty(path))
            {
                result.AddError(0, "No export file.");
                return result;
            }
            try
            {
                var document = new DocumentPackage();
                foreach (DocumentPackage package in Packages)
                {
                    document.Reports.AddRange(package.Reports);
                }
                using (Stream data = document.ToStream())
                using (FileStream file = File.Create(path))
                {
                    data.CopyTo(file);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                result.AddError(0, exception.Message);
            }
            return result;
        }

        /// <summary>Takes the document's data through the behaviours: the document starts, the partial-package behaviours
        /// give their packages, the document ends.</summary>
        private void Render()
        {
            Packages.Clear();
            var start = new DocumentEventArgs();
            foreach (IRequestBehavior behavior in RequestBehaviors.ToList())
            {
                behavior.InitializeDocument(this, start);
            }
            foreach (PartialDocumentPackageRequestBehavior behavior in RequestBehaviors.OfType<PartialDocumentPackageRequestBehavior>().ToList())
            {
                Packages.AddRange(behavior.RequestPackages());
            }
            var end = new DocumentEventArgs { Package = Packages.LastOrDefault() };
            foreach (IRequestBehavior behavior in RequestBehaviors.ToList())
            {
                behavior.FinalizeDocument(this, end);
            }
        }

        public void Dispose()
        {
            Close();
            Packages.Clear();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>How a preview fits its pages.</summary>
    public enum PreviewZoom
    {
        Page,
        FullWidth,
        RealSize
    }
}
