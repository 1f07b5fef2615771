using System;
using System.Collections.Generic;
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.ExternalThird.InputExternalThird;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Third
{
	/// <summary>
	/// Elément de tiers autour duquel s'articule les vues XAML de ce tiers.
	/// Responsabilité :
	/// - Responsable du fournisseur de données des informations de l'élément externe courant.
	/// - Information concernant les filtres de l'élément externe.
	/// </summary>
	public class LookupWorkProviderModule : UICustomLookupModule<LookupWorkProviderModule, LookupWorkProvider, Guid, LookupWorkProviderFilter>
	{
		#region Variables locales
		List<Data.FormatState.SortedColumn> _sortColumns;
		#endregion
		
		#region Proriétés de dépendances
		/// <summary>
		/// Commande de gestion du bouton d'ajout d'un tiers au formulaire
		/// </summary>
		public static readonly ViewCommandProperty<LookupWorkProviderModule> AddExternalThirdCommandProperty =
			new ViewCommandProperty<LookupWorkProviderModule>(
				"AddExternalThirdCommand",
				AddExternalThirdCommandProperty_Execute);

		#endregion

		#region Propriétés
		/// <summary>
		/// Valeur que doit prendre le droit "Autorisation controle outil" sur le formulaire d'ajout tiers externe et d'ajout tiers client.
		/// </summary>
		public RightType CanAddOverrideRightType
		{
			get
			{
				// The footer notifier fills CanExecute through its listeners; the right is only
				// granted when one of them allows adding.
				ExternalThirdFooterNotifierEventArgs notifierEvent = new ExternalThirdFooterNotifierEventArgs();
				notifierEvent.NotifierLevel = FooterNotifierLevel.UpdateUIState;
				InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(notifierEvent);
				
				if (notifierEvent.CanExecute)
				{
					// Write is returned only if the footer allows it and the user holds creation
					// rights on function "23"; otherwise None.
					if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "23"))
					{
						return RightType.Write;
					}
				}
				
				return RightType.None;
			}
		}
		
		/// <summary>
		/// Obtient la commande d'ajout d'un tiers au formulaire.
		/// </summary>
		public ViewCommand AddExternalThirdCommand
		{
			get
			{
				return GetValue<ViewCommand>(AddExternalThirdCommandProperty);
			}
		}
		#endregion
		
		#region Constructeurs
		
		/// <summary>
		/// Constructeur
		/// </summary>
		public LookupWorkProviderModule() : base()
		{
			// Saved sort columns are applied when the manager loads its format state.
			Manager.LoadFormatState += new EventHandler<FormatStateEventArgs>(Manager_LoadFormatState);
		}
		
		#endregion
		
		#region Méthodes
		
		/// <summary>
		/// Méthode qui permet un clé en string d'avoir le LookupWorkProvider correspondant.
		/// </summary>
		/// <param name="key">la clé en string</param>
		/// <returns>Renvoi le LookupWorkProvider à partir de la clé</returns>
		protected override LookupWorkProvider KeyToEntity(Guid key)
		{
			return InstanceFor<LookupWorkProviderDataProvider>().GetEntity(key);
		}
		
		/// <summary>
		/// Méthode qui permet de charger les tiers de type prestataires de services de la liste de choix.
		/// </summary>
		/// <returns>Renvoi l'<see cref="IEnumerable" /> de <see cref="LookupWorkProvider" />.</returns>
		protected override IEnumerable<LookupWorkProvider> LoadEntities()
		{
			BusinessResult businessResult;
			// Params.Entity is the lookup's current filter, so the data provider cache is reused
			// when the equality handler matches it.
			IEnumerable<LookupWorkProvider> workProviders = InstanceFor<LookupWorkProviderDataProvider>().GetEntities(Params.Entity, out businessResult);
			
			// Business violations are raised instead of silently returning a partial list.
			if (businessResult.HasViolations())
			{
				ThrowBusinessResult(businessResult);
			}
			
			return workProviders;
		}
		
		/// <summary>
		/// Méthode qui permet de Filter les tiers de type prestataires de service de la liste de choix par rapport à un string.
		/// </summary>
		/// <param name="param">Paramètres de la requête de filtre.</param>
		/// <param name="options">Options de la requête de filtre.</param>
		/// <param name="autocompletion">Renvoi l'autocompletion.</param>
		/// <returns>Renvoi les tiers de type prestataires de service.</returns>
		protected override IEnumerable<EntityViewBase<LookupWorkProvider>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
		{
			// Error messages are only requested once the typed criteria reach the minimum filter
			// length, avoiding errors while the user is still typing.
			options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
			return base.Filter(param, options, out autocompletion);
		}
		
		/// <summary>
		/// Méthode qui permet de recupérer le texte d'une EntityViewBase. Chaine dans laquelle le texte saisie par l'utilisateur est recherché pour effectuer le filtre.
		/// </summary>
		/// <param name="view">contient le LookupWorkProvider</param>
		/// <returns>Le texte du LookupWorkProvider</returns>
		protected override string ViewToText(EntityViewBase<LookupWorkProvider> view)
		{
			// The searchable text is "Name FirstName" when a first name exists, so users can match
			// on either part.
			if (!string.IsNullOrEmpty(view.Entity.FirstName))
			{
				return view.Entity.Name + " " + view.Entity.FirstName;
			}
			
			return view.Entity.Name;
		}
		
		private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
		{
			BusinessResult ambiguousError = null;
			FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref ambiguousError);
			
			// A sort state that cannot be applied unambiguously is reported as a business error.
			if (ambiguousError.HasViolations())
			{
				ThrowBusinessResult(ambiguousError);
			}
		}
		#endregion
		
		#region Evènement
		private static void AddExternalThirdCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupWorkProviderModule> e)
		{
			string modalFormTitle = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewExternalThirdTitle");
			ExternalThirdFooterNotifierEventArgs notifierEvent = new ExternalThirdFooterNotifierEventArgs();
			// Asks the footer listeners for the company, farm group and third kind the new third
			// should belong to.
			notifierEvent.NotifierLevel = FooterNotifierLevel.GetCompanyID;
			e.EntityView.InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(notifierEvent);
			
			// Equivalent to: company-only mode, or a non-empty farm group; without either no form
			// is opened.
			if ((!GuidHelper.IsNullOrEmpty(notifierEvent.FarmGroupId) && !notifierEvent.IsOnlyCompanyThird) || notifierEvent.IsOnlyCompanyThird)
			{
				InputExternalThirdModule controller = new InputExternalThirdModule();
				
				if (notifierEvent.IsOnlyCompanyThird)
				{
					controller.Mode = ExternalThirdMode.Company;
				}
				else
				{
					controller.Mode = ExternalThirdMode.Farm;
				}
				
				controller.NewExternalThird(notifierEvent);
				
				InputExternalThirdDetailControl inputExternalThird = new InputExternalThirdDetailControl();
				inputExternalThird.DataContext = controller.CurrentItems;
				
				if (notifierEvent.ThirdKind != null)
				{
					string mantisID0004865Title = string.Empty;
					
					// When the kind is both client and work provider, the title falls back to the
					// generic new-third title set above.
					if (notifierEvent.ThirdKind.IsClient)
					{
						mantisID0004865Title = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewClientTitle");
					}
					
					if (notifierEvent.ThirdKind.IsWorkProvider)
					{
						if (string.IsNullOrEmpty(mantisID0004865Title))
						{
							mantisID0004865Title = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewWorkProviderTitle");
						}
						else
						{
							mantisID0004865Title = modalFormTitle;
						}
					}
					
					modalFormTitle = mantisID0004865Title;
				}
				
				using (UIModalForm form = new UIModalForm(controller, inputExternalThird, modalFormTitle))
				{
					if (form.ShowDialog() == DialogResult.Ok)
					{
						// An empty Id means nothing was created, so no notification is sent even
						// after OK.
						if (controller.CurrentItems.CurrentItem.Id != Guid.Empty)
						{
							notifierEvent.NotifierLevel = FooterNotifierLevel.NewEntityAdded;
							notifierEvent.AddedEntityId = controller.CurrentItems.CurrentItem.Id;
							
							// The external-third and work-provider lookup caches are invalidated before notifying, so
							// listeners reacting to the new id reload fresh data.
							e.EntityView.InstanceFor<LookupExternalThirdDataProvider>().Invalidate();
							e.EntityView.InstanceFor<LookupWorkProviderDataProvider>().Invalidate();
							// Reuses the same event object with the added id so the footer can
							// select the new entity.
							e.EntityView.InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(notifierEvent);
						}
					}
				}
			}
		}
		#endregion
	}
}
