/*
 * Code-behind for a control defined in XAML and derived from UIControl, adding no logic beyond
 * loading its markup.
 */
using System.Windows;
using System.Windows.Markup;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Logique d'interaction pour InputDocumentDetailForm.xaml
    /// </summary>
    public partial class InputDocumentDetailForm : Lanlavik.Windows.UIControl
    {
        public InputDocumentDetailForm()
        {
            // Builds the elements declared in the XAML, so named elements are only usable after
            // this call.
            InitializeComponent();
        }
    }
}
