namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using Lanlavik.PV.Common.Economic.OtherCreditCost;

    /// <summary>
    /// Vue du formulaire de saisie d'un recette spécifique
    /// </summary>
    public class InputOtherCreditForm : InputOtherCreditCostForm
    {
        #region Constructeurs & Destructeurs

        /// <summary>
        /// Constructeur de la vue
        /// </summary>
        public InputOtherCreditForm()
        {
            // The name is fixed before the category is set, so the form is identifiable while the
            // module is configured.
            this.Name = "xOtherCreditForm";
            // The category set here makes the shared form, lookups and labels behave as the credit
            // variant rather than the cost variant.
            base.Module.OtherCreditCostCategoryKind = OtherCreditCostCategoryKind.Credit;
            this.Title = ApplicationResources.Instance.GetString("Core.Economic.OtherCreditCost.InputOtherCreditCostForm.OtherCreditTitle");
        }

        #endregion
    }
}
