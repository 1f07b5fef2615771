using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// The detail of a burrying mode, as its lookup's add command and its screen show it (bound to the items of the module).
    /// </summary>
    public partial class InputBurryingModeDetailControl : UIControl
    {
        public InputBurryingModeDetailControl()
        {
            InitializeComponent();
        }
    }
}
