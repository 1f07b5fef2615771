/*
 * Code-behind for the farm labor price entry form. The constructor builds the XAML, creates an
 * InputFarmLaborPriceModule, hides the navigator, and hooks the Loaded and filter-change events.
 * On Loaded, data is reloaded through ActualizeDataCommand only when the module has flagged that a
 * refresh is needed. A filter change makes the shared printing command re-evaluate whether it can
 * run.
 */
using System.Windows;

using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Economic.FarmLabor
{
  public partial class InputFarmLaborPriceForm : UIEntityForm.UIEntityForm
  {
    #region A - Module  & Constructors
    void InitializeModule()
    {
      this.Module = new InputFarmLaborPriceModule();
    }

    public InputFarmLaborPriceModule Module
    {
      get { return (InputFarmLaborPriceModule)this.InternalModule; }
      set
      {
        this.InternalModule = value;
        // Both inherited slots hold the same instance. The getter casts InternalModule back to
        // InputFarmLaborPriceModule, so storing a module of another type there would make that
        // cast throw.
        this.InternalPVModule = value;
      }
    }

    public InputFarmLaborPriceForm()
    {
      this.InitializeComponent();

      InitializeModule();

      FunctionManager.SetOverrideVisibility(this.Navigator, System.Windows.Visibility.Collapsed);
      this.Loaded += InputFarmLaborPriceForm_Loaded;
      // This must come after InitializeModule, because Module is null until then.
      Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
    }

    private void DefaultFilterModule_FilterChanged(object sender, Settings.DefaultFilterSettingsChangedEventArgs e)
    {
      Printing.FarmLaborPricePrintingCommand.PrintingCommand.Refresh();
    }
    #endregion

    private void InputFarmLaborPriceForm_Loaded(object sender, RoutedEventArgs e)
    {
      if (this.Module != null && this.Module.NeedRefresh)
      {
        ActualizeDataCommand.Execute(null, null);
        // The flag is cleared only after the reload. A notification arriving later sets it again
        // for the next Loaded.
        this.Module.NeedRefresh = false;
      }
    }

    #region B - UIEntityForm Method Implementations
    protected override bool LoadData()
    {
      return this.Module.LoadData();
    }
    #endregion

  }
}
