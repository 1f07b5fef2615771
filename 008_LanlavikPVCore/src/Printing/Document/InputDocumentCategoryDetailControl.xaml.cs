using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// The detail of a document category, beside the list of the document category screen.
    /// </summary>
    public partial class InputDocumentCategoryDetailControl : UIControl
    {
        public InputDocumentCategoryDetailControl()
        {
            InitializeComponent();
        }
    }
}
