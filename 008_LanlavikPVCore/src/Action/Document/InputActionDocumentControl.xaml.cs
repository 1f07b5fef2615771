/*
 * Code-behind for a XAML control; its constructor only loads the markup.
 */
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Action.Document
{
    public partial class InputActionDocumentControl : UIControl
    {
        public InputActionDocumentControl()
        {
            InitializeComponent();
        }
    }
}
