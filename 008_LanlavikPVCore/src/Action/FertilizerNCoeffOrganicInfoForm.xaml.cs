/*
 * Displays organic N coefficient information, choosing its text sections through a module built
 * from the action status given to the constructor.
 */
using System;
using System.Windows;

namespace Lanlavik.PV.Core.Action
{
  /// <summary>
  /// Interaction logic for FertilizerNCoeffOrganicInfoForm.xaml
  /// </summary>
  public partial class FertilizerNCoeffOrganicInfoForm : Lanlavik.Progiciel.Windows.UIForm
  {
    /// <summary>
    /// Typed access to the module stored in InternalModule; set by InitializeModule after the
    /// components load.
    /// </summary>
    public new FertilizerNCoeffOrganicInfoModule Module
    {
      get => (FertilizerNCoeffOrganicInfoModule)InternalModule;
      set => InternalModule = value;
    }

    private void InitializeModule(Common.Action.ActionStatuses actionStatus)
    {
      Module = new FertilizerNCoeffOrganicInfoModule(actionStatus);
    }

    public FertilizerNCoeffOrganicInfoForm(Common.Action.ActionStatuses actionStatus)
    {
      InitializeComponent();

      InitializeModule(actionStatus);
    }
  }
}
