using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// The form of a new variety, as the variety lookup's add command shows it in a modal window (bound to the variety
    /// module).
    /// </summary>
    public partial class InputVarietyForm : UIControl
    {
        public InputVarietyForm()
        {
            InitializeComponent();
        }
    }
}
