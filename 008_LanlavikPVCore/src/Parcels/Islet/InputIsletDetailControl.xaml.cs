using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    /// Partial class to encapsulate UI-rendering code.
    /// </summary>
    public partial class InputIsletDetailControl : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputIsletDetailControl"/> class.
        /// </summary>
        public InputIsletDetailControl()
        {
            InitializeComponent();
            // Selecting the whole code on focus lets typing replace it instead of appending to it.
            xIsletCode.GotFocus += IsletCode_GotFocus;
        }

        /// <summary>
        /// Handles the GotFocus event of the IsletCode control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void IsletCode_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            xIsletCode.SelectAll();
        }
    }
}
