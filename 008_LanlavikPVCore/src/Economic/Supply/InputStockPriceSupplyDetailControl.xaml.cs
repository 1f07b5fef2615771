/*
 * Turns a double-click on the control's data grid into the module's modify command, run only when
 * that command allows it.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Core.Economic.Supply.InputStockPriceSupply;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Interaction logic for InputStockPriceSupplyDetailControl.xaml
    /// </summary>
    public partial class InputStockPriceSupplyDetailControl : UIControl
    {
        /// <summary>
        /// Constructeur de la classe InputStockPriceSupplyDetailControl.
        /// </summary>
        public InputStockPriceSupplyDetailControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The click position and the clicked row are not read, so the command acts on whatever the
        /// module considers selected.
        /// </summary>
        private void ExtendedDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The DataContext must be a StockPriceSupplyView whose Module is an
            // InputStockPriceSupplyModule, or a cast gives null and this line throws.
            if (((this.DataContext as StockPriceSupplyView).Module as InputStockPriceSupplyModule).ModifyCommand.CanExecute(null))
            {
                ((this.DataContext as StockPriceSupplyView).Module as InputStockPriceSupplyModule).ModifyCommand.Execute(null);
            }
        }
    }
}
