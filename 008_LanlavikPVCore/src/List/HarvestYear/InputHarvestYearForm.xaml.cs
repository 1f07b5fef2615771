/*
 * Code-behind for the harvest-year input form. The constructor builds the form's module, adjusts
 * the year navigator according to the user's rights on "25", and then loads the module's data.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.List.HarvestYear
{
  public partial class InputHarvestYearForm : Lanlavik.Progiciel.Windows.UIForm
  {
    void InitializeModule()
    {
      // The module is created before the constructor uses it, and the Module property stores it in
      // the base form's InternalModule.
      this.Module = new InputHarvestYearModule();
    }

    /// <summary>Obtient ou définit la donnée de la vue.</summary>
    public InputHarvestYearModule Module
    {
      get { return((InputHarvestYearModule)this.InternalModule); }
      set { this.InternalModule = value; }
    }

    public InputHarvestYearForm()
    {
      InitializeComponent();

      InitializeModule();

      bool isModification = FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "25");
      bool isConsultation = FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "25");

      // Without either right, or without the navigator element, the navigator keeps its markup
      // settings. Consultation hides it even when modification is also granted, while modification
      // alone limits it to the View and ViewCustom buttons.
      if ((isModification || isConsultation) && this.xHarvestYearNavigator != null)
      {
        if (isConsultation)
        {
          this.xHarvestYearNavigator.Visibility = System.Windows.Visibility.Collapsed;
        }
        else
        {
          this.xHarvestYearNavigator.Buttons = NavigatorButtons.View | NavigatorButtons.ViewCustom;
        }
      }
      // Data loads last, once the module exists and the navigator is configured.
      this.Module.LoadData();
    }
  }
}
