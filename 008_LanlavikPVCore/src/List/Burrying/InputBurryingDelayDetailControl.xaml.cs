using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// The detail of a burrying delay, as its lookup's add command and its screen show it (bound to the items of the module).
    /// </summary>
    public partial class InputBurryingDelayDetailControl : UIControl
    {
        public InputBurryingDelayDetailControl()
        {
            InitializeComponent();
        }
    }
}
