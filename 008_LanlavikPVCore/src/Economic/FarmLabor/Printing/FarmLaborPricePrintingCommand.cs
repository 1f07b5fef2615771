/*
 * Exposes one lazily created DelegateCommand that prints a farm labor report from the open price
 * form. Each print builds a new FarmLaborPricePrinter around the form instance held by
 * InputFarmLaborPriceFormProxy. The command can run only with a non-null parameter, an existing
 * form and at least one current item. The form refreshes this command when its filter changes, so
 * the enabled state is re-evaluated.
 */
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Economic.FarmLabor.Printing
{
  public static class FarmLaborPricePrintingCommand
  {
    #region Fields
    private static DelegateCommand _printingCommand;
    public static DelegateCommand PrintingCommand
    {
      get
      {
        // Created on first access and shared by every caller after that.
        if (_printingCommand == null)
        {
          _printingCommand = new DelegateCommand("PrintingCommand", typeof(FarmLaborPricePrintingCommand), PrintingCommand_Execute, PrintingCommand_CanExecute);
        }
        return _printingCommand;
      }
    }

    private static bool PrintingCommand_CanExecute(object parameter)
    {
      if (parameter == null)
      {
        return false;
      }

      return CanPrint();
    }

    private static void PrintingCommand_Execute(object parameter)
    {
      Print(parameter);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Renvoie une instance de la classe FarmLaborPricePrinter.
    /// </summary>
    private static FarmLaborPricePrinter Printer()
    {
      // A printer is built per call from whatever form the proxy currently holds, so no printer
      // state carries over between prints.
      return new FarmLaborPricePrinter((InputFarmLaborPriceForm)InputFarmLaborPriceFormProxy.Instance.GetInstance());
    }

    /// <summary>
    /// Impression.
    /// </summary>
    public static void Print(object parameter)
    {
      // The parameter must be a FarmLaborPrintings value; any other type makes the cast throw.
      Printer().Print((Common.Printing.FarmLaborPrintings)parameter);
    }

    /// <summary>
    /// Lance l'impression à partir des paramètres de la tâche et indique si elle a été validée.
    /// </summary>
    public static bool Print(Engine.Printing.PrintingTaskPVParameters taskParameters, System.Collections.Generic.List<System.Guid> selectedIds, bool changeFilterPreviewExecuting)
    {
      return Printer().Print(taskParameters, selectedIds, changeFilterPreviewExecuting);
    }

    /// <summary>
    /// Indique si on peut imprimer ou non.
    /// </summary>
    private static bool CanPrint()
    {
      // Without an open form there is nothing to print from.
      if (!InputFarmLaborPriceFormProxy.Instance.HasInstance())
      {
        return false;
      }

      InputFarmLaborPriceForm farmLaborPricePriceForm = (InputFarmLaborPriceForm)InputFarmLaborPriceFormProxy.Instance.GetInstance();

      // A null or empty item list disables printing even when the form exists.
      if (farmLaborPricePriceForm.Module.CurrentItems == null || farmLaborPricePriceForm.Module.CurrentItems.Count == 0)
      {
        return false;
      }

      return true;
    }
    #endregion
  }
}
