using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// The detail of a ZDH shown in the map's side bar, on the current item of its module.
    /// </summary>
    public partial class InputZDHDetailControl : UIControl
    {
        public InputZDHDetailControl()
        {
            InitializeComponent();
        }
    }
}
