/*
 * Turns an action status into two complementary visibilities, one for the advised section and one
 * for the planned and realized section.
 */
using System;
using Lanlavik.PV.Common.Action;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Action
{
  public class FertilizerNCoeffOrganicInfoModule : UIItemModule<PV.Common.Action.Action, InputAction.ActionView>
  {
    public FertilizerNCoeffOrganicInfoModule(ActionStatuses status) : base(UIModuleBaseOptions.ReadOnly)
    {
      // Only Advised shows the advised section; every other status collapses it and shows the
      // planned and realized section instead.
      if (status == ActionStatuses.Advised)
      {
        AdvisedActionVisibility = System.Windows.Visibility.Visible;
        PlannedAndRealizedActionVisibility = System.Windows.Visibility.Collapsed; 
      }
      else
      {
        AdvisedActionVisibility = System.Windows.Visibility.Collapsed;
        PlannedAndRealizedActionVisibility = System.Windows.Visibility.Visible;
      }
    }

    /// <summary>
    /// Set once in the constructor; private setters keep both values fixed for the module's life.
    /// </summary>
    public System.Windows.Visibility AdvisedActionVisibility { get; private set; }

    public System.Windows.Visibility PlannedAndRealizedActionVisibility { get; private set; }
  }
}
