using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Secondary
{
    /// <summary>
    /// The detail of a secondary object shown in the map's side bar, on the current item of its module.
    /// </summary>
    public partial class InputSecondaryObjectDetailControl : UIControl
    {
        public InputSecondaryObjectDetailControl()
        {
            InitializeComponent();
        }
    }
}
