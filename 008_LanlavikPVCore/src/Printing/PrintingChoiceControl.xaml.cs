/*
 * Code-behind for a XAML control that adds no logic beyond loading its markup.
 */
namespace Lanlavik.PV.Core.Printing {
    /// <summary>
    /// PrintingChoiceControl
    /// </summary>
    public partial class PrintingChoiceControl : Lanlavik.Windows.UIControl {

        public PrintingChoiceControl() {
            // Builds the control's content from its paired XAML markup.
            InitializeComponent();
        }
    }
}
