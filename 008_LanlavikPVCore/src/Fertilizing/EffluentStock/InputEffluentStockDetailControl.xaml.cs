using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>
    /// The detail of an effluent stock on the effluent stock screen; its ending stock box shows the label the screen names
    /// after the filter's harvest year.
    /// </summary>
    public partial class InputEffluentStockDetailControl : UIControl
    {
        public InputEffluentStockDetailControl()
        {
            InitializeComponent();
        }
    }
}
