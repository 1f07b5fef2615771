/*
 * Code-behind for a user control whose grid double-click runs the modify command of an input stock
 * price harvest module, but only when the data context holds such a module and the command can
 * execute.
 */
using System.Windows.Input;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest;

namespace Lanlavik.PV.Core.Economic.Harvest
{
  public partial class StockDetail : UIControl
  {
    #region Constructors

    public StockDetail()
    {
      InitializeComponent();
    }

    #endregion Constructors

    #region Private methods

    private void ExtendedDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // The cast throws if DataContext is not a StockPriceHarvestView; other module types are
      // ignored, and checking CanExecute stops a double-click from running the command while it is
      // disabled.
      if (((StockPriceHarvestView) this.DataContext).Module is InputStockPriceHarvestModule inputStockPriceHarvestModule && inputStockPriceHarvestModule.ModifyCommand.CanExecute())
      {
        inputStockPriceHarvestModule.ModifyCommand.Execute();
      }
    }

    #endregion
  }
}
