using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.Rootstock
{
    /// <summary>
    /// The detail of a rootstock, as its lookup's add command and its screen show it (bound to the items of the module).
    /// </summary>
    public partial class InputRootstockDetailControl : UIControl
    {
        public InputRootstockDetailControl()
        {
            InitializeComponent();
        }
    }
}
