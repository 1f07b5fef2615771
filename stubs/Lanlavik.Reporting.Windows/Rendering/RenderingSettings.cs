// Stand-in for the settings of Lanlavik.Reporting.Rendering's DocumentRender: the rendering's printer and title, the preview's
// title, export actions and events, and the PDF export's file and options.
using System;
using Lanlavik.Windows.Input;

namespace Lanlavik.Reporting.Rendering
{
    public class RenderSettings
    {
        public PrinterSettings PrinterSettings { get; set; }

        public string DocumentRenderTitle { get; set; }
    }

    public class PreviewSettings
    {
        public string PreviewTitle { get; set; }

        /// <summary>Whether the preview offers the export to PDF.</summary>
        public bool ShowExportToPdfActions { get; set; }

        /// <summary>The export the preview's PDF actions do.</summary>
        public ExportPdfSettings ExportPdfSettings { get; } = new ExportPdfSettings();

        /// <summary>Raised when the preview opens, for the contextual tab the ribbon shows with it.</summary>
        public event EventHandler<ContextualToolBarEventArgs> ContextualToolBarInitializing;

        /// <summary>Raised before the preview is rendered again; a handler may cancel it.</summary>
        public event EventHandler<RenderRefreshShowEventArgs> RenderRefreshShow;

        internal void OnContextualToolBarInitializing(ContextualToolBarEventArgs e) => ContextualToolBarInitializing?.Invoke(this, e);

        internal void OnRenderRefreshShow(RenderRefreshShowEventArgs e) => RenderRefreshShow?.Invoke(this, e);
    }

    public class ExportSettings
    {
        public ExportPdfSettings ExportPdfSettings { get; set; } = new ExportPdfSettings();
    }

    public class ExportPdfSettings
    {
        public string ExportFilePath { get; set; }

        /// <summary>Whether the preview asks the user for the file before it exports.</summary>
        public bool MustShowFileSaveDialogInPreview { get; set; }

        public PdfNorme PdfNorme { get; set; }

        public PdfFontMode PdfFontMode { get; set; }

        public JpegQuality JpegQuality { get; set; }
    }

    public enum PdfNorme
    {
        Standard_PDF,
        PDF_A
    }

    public enum PdfFontMode
    {
        Standard,
        Embedded
    }

    /// <summary>The compression of the images of a PDF: none keeps them as they are.</summary>
    public enum JpegQuality
    {
        None,
        Low,
        Medium,
        High
    }

    /// <summary>The contextual tab group the ribbon shows with the preview, set by the handler.</summary>
    public class ContextualToolBarEventArgs : EventArgs
    {
        public ToolBarContextualTabGroupAction ContextualTab { get; set; }
    }

    /// <summary>A refresh of the preview about to run; CancelRefresh stops it.</summary>
    public class RenderRefreshShowEventArgs : EventArgs
    {
        public bool CancelRefresh { get; set; }
    }
}
