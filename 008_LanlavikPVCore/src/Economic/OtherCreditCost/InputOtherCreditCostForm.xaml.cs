/*
 * Entry form for other credits and costs, built on the generic entity form. The constructor builds
 * the XAML, then creates the module. The form's business filter form, data loading and one-time
 * sort all go through that module.
 */
using System.Windows;

using Lanlavik.PV.Common;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.Economic.OtherCreditCost;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
  /// <summary>
  /// Interaction logic for InputOtherCreditCostForm.xaml
  /// </summary>
  public partial class InputOtherCreditCostForm : UIEntityForm.UIEntityForm
  {

    #region Module

    private void InitializeModule()
    { 
      Module = new InputOtherCreditCostModule();
    }

    /// <summary>
    /// Return the module
    /// </summary>
    public InputOtherCreditCostModule Module
    {
      get { return (InputOtherCreditCostModule)InternalModule; }
      // Stores the same instance in both base-class slots, so the getter's cast back to this
      // module type holds.
      set
      {
        InternalModule = value;
        InternalPVModule = value;
      }
    }
    #endregion

    public InputOtherCreditCostForm()
    {
      InitializeComponent();
      // Must follow InitializeComponent and precede Loaded, since the Loaded handler and LoadData
      // use Module.
      InitializeModule();

      Loaded += InputOtherCreditCostForm_Loaded;
    }

    private void InputOtherCreditCostForm_Loaded(object sender, RoutedEventArgs e)
    {
        Module.AddSort(); 
        // Unsubscribing makes the sort run only on the first Loaded, even if the window is loaded
        // again.
        Loaded -= InputOtherCreditCostForm_Loaded;
    }


    // retourne la form du filtre métier
    protected override BusinessFilterForm GetBusinessFilterForm()
    {
      return new OtherCreditCostBusinessFilterForm(Module.BusinessFilterModule);
    }

    protected override bool LoadData()
    {
      return Module.LoadData();
    }
  }
}
