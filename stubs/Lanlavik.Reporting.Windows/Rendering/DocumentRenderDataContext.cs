// Stand-in for Lanlavik.Reporting.Rendering.DocumentRenderDataContext and HosterClosed: what the preview's controls are bound to
// (the render previewed and the control hosting the preview), and the call made with the render when the preview closes.
namespace Lanlavik.Reporting.Rendering
{
    /// <summary>Called with the render whose preview closed.</summary>
    public delegate void HosterClosed(DocumentRender documentRender);

    public class DocumentRenderDataContext
    {
        public DocumentRenderDataContext(DocumentRender documentRender)
        {
            DocumentRender = documentRender;
            UserControlInterop = new PreviewHost(documentRender);
        }

        /// <summary>The render previewed.</summary>
        public DocumentRender DocumentRender { get; }

        /// <summary>The control hosting the preview.</summary>
        public PreviewHost UserControlInterop { get; }
    }

    /// <summary>The control hosting a render's preview; closing it closes the preview.</summary>
    public class PreviewHost
    {
        private readonly DocumentRender _documentRender;

        public PreviewHost(DocumentRender documentRender)
        {
            _documentRender = documentRender;
        }

        public void Close()
        {
            _documentRender.Close();
        }
    }
}
