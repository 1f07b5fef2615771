using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.SIE
{
    /// <summary>
    /// The detail of an SIE shown in the map's side bar, on the current item of its module.
    /// </summary>
    public partial class InputSIEDetailControl : UIControl
    {
        public InputSIEDetailControl()
        {
            InitializeComponent();
        }
    }
}
