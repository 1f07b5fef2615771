/*
 * Specializes the credit and cost input form for costs: the constructor sets the shared module's
 * category kind to Cost and loads the window title from application resources.
 */
using System.Windows;

using Lanlavik.PV.Common.Economic.OtherCreditCost;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
  public class InputOtherCostForm : InputOtherCreditCostForm
  {
    public InputOtherCostForm()
    {
      Name = "xOtherCosttForm";

      Module.OtherCreditCostCategoryKind = OtherCreditCostCategoryKind.Cost;
      Title = Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.OtherCreditCost.InputOtherCreditCostForm.OtherCostTitle");
    }
  }
}
