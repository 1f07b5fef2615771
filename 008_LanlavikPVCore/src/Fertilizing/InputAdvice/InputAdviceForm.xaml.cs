/*
 * Builds the XAML components, then creates an InputAdviceModule around a new
 * AdviceBusinessFilterModule; the filter form and data loading both go through that module.
 */
using Lanlavik.PV.Core.BusinessFilter;
using System.Windows;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Fertilizing.InputAdvice
{
  /// <summary>
  /// Logique d'interaction pour InputAdviceForm.xaml
  /// </summary>
  public partial class InputAdviceForm : UIEntityForm.UIEntityForm
  {
    private void InitializeModule()
    {
      AdviceBusinessFilterModule businessFilterModule = new();
      // This same filter module is later handed to the filter form.
      this.Module = new InputAdviceModule(businessFilterModule);
    }

    public InputAdviceModule Module
    {
      get => (InputAdviceModule)(this.InternalModule);
      set
      {
        // Both base fields receive the same object, so base-class code reading either one sees
        // this module.
        this.InternalPVModule = value;
        this.InternalModule = value;
      }
    }

    public InputAdviceForm()
    {
      this.InitializeComponent();
      this.InitializeModule();
    }

    protected override Lanlavik.PV.Core.BusinessFilter.BusinessFilterForm GetBusinessFilterForm()
    {
      return new AdviceBusinessFilterForm(this.Module.BusinessFilterModule);
    }

    protected override bool LoadData()
    {
      return this.Module.LoadData();
    }
  }
}
