/*
 * Code-behind for a control defined in XAML; it adds nothing beyond loading its markup.
 */
namespace Lanlavik.PV.Core.Action {
    
    
    /// <summary>
    /// InputActionSynthesisControl
    /// </summary>
    public partial class InputActionSynthesisControl : Lanlavik.Windows.UIControl {
        
        public InputActionSynthesisControl() {
            // Loads the paired XAML markup; elements named in it are null until this call runs.
            InitializeComponent();
        }
    }
}
