using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// The detail of a unit, as its lookup's add command and its screen show it (bound to the items of the module).
    /// </summary>
    public partial class InputUnitDetailControl : UIControl
    {
        public InputUnitDetailControl()
        {
            InitializeComponent();
        }
    }
}
