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
	/// Formulaire de saisie des tiers externes le cas des exploitations tenant compte des droits fonctionnels
	/// </summary>
	public class InputFarmExternalThirdForm : InputExternalThirdForm
	{
		#region Constructeur / Destructeur
		/// <summary>
		/// Entry form for farm-level contacts, with the function code and titles for that mode.
		/// </summary>
		public InputFarmExternalThirdForm()
			: base()
		{
			this.Module.Mode = ExternalThirdMode.FarmThird;
			this.TitleAddId = "Core.Third.ExternalThird.InputExternalThirdForm.AddFarmExternalThirdTitle";
			this.TitleModificationId = "Core.Third.ExternalThird.InputExternalThirdForm.FarmExternalThird";
			this.Name = "xExternalThirdFarmForm";//nécessaire pour donner un location.name/Id aux tabItems pour les mettre en cache si souhaité sur l'utilisateur course
			SetValue(FunctionManager.FunctionProperty, "23");
			SetValue(UIFormatStateManager.IdProperty, this.Name);
			this.FilterHarvestYearOverrideRightType = RightType.None;
            // The company filter is left unrestricted here, unlike the company form, which leaves
            // the farm group filter open instead.
            this.FilterCompaniesOverrideRightType = RightType.None;
			this.FilterFarmsOverrideRightType = RightType.None;

            // ne pas restreindre l'accès dans le cas d'un conseiller car il doit pouvoir choisir quel est le groupe d'exploitation
            if (PVContextManager.GetThirdUserKind() == ThirdUserKind.Advisor)
                this.FilterFarmsGroupOverrideRightType = RightType.None;

            // The list title replaces any title the base constructor set.
            this.Title = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.FarmExternalThirdListTitle");
		}

		#endregion
	}
}
