using System.Windows.Input;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Supply {
    /// <summary>
    /// Interaction logic for RiskAndSafetyControl.xaml
    /// </summary>
    public partial class RiskAndSafetyControl : UIControl {
        public RiskAndSafetyControl() {
            this.InitializeComponent();
            // Preview is used so F7 is intercepted while tunnelling, before child controls such as
            // the grids can act on it.
            this.PreviewKeyDown += RiskAndSafetyControl_PreviewKeyDown;
        }

        /// <summary>
        /// Marking F7 as handled stops the function-key shortcut from reaching the host while this
        /// control has focus.
        /// </summary>
        void RiskAndSafetyControl_PreviewKeyDown(object sender, KeyEventArgs e) {
            // supprimer les raccourcis sur les touche de fonction
            if (e.Key == Key.F7) {
                e.Handled = true;
            }
        }
    }
}
