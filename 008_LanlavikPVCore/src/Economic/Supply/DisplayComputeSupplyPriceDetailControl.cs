using System.Windows.Controls;
using System.Windows.Data;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Detail of the computation of a supply's price, shown in a modal window by the stock screen: it shows its data
    /// context, the computed supply price of the compute supply price module.
    /// </summary>
    public class DisplayComputeSupplyPriceDetailControl : UIControl
    {
        /// <summary>
        /// The control's content is its data context.
        /// </summary>
        public DisplayComputeSupplyPriceDetailControl()
        {
            SetBinding(ContentControl.ContentProperty, new Binding());
        }
    }
}
