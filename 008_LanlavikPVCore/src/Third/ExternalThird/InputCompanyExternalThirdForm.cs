using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common;
using Lanlavik.Rights;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    /// <summary>
    /// Formulaire de saisie des tiers externes tenant compte des droits fonctionnels
    /// </summary>
    public class InputCompanyExternalThirdForm : InputExternalThirdForm
    {

        #region Constructeur / Destructeur

        /// <summary>
        /// Entry form for company-level contacts; the mode set here decides which contacts the
        /// module handles.
        /// </summary>
        public InputCompanyExternalThirdForm()
            : base()
        {
            this.Module.Mode = ExternalThirdMode.CompanyThird;
            this.TitleAddId = "Core.Third.ExternalThird.InputExternalThirdForm.AddCompanyExternalThirdTitle";
            this.TitleModificationId = "Core.Third.ExternalThird.InputExternalThirdForm.CompanyExternalThird";
            // Name must be set before it is reused as the format state id two lines below.
            this.Name = "xExternalThirdCompanyForm";//nécessaire pour donner un location.name/Id aux tabItems pour les mettre en cache si souhaité sur l'utilisateur course
            SetValue(FunctionManager.FunctionProperty, "22");
            SetValue(UIFormatStateManager.IdProperty, this.Name);

            // The harvest year, farm and farm group filters are not restricted on this form, since
            // company contacts do not depend on them.
            this.FilterHarvestYearOverrideRightType = RightType.None;
            this.FilterFarmsOverrideRightType = RightType.None;
            this.FilterFarmsGroupOverrideRightType = RightType.None;
                    
            // The list title replaces any title the base constructor set.
            this.Title = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.CompanyExternalThirdListTitle");
        }

        #endregion

    }
}
