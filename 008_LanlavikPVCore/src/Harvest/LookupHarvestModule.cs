/*
 * Backs a lookup list of harvestable crops: entities come from LookupHarvestDataProvider, are
 * shown by name and filtered through the base lookup, and the Params filter view drives the filter
 * panel's visibility and the botanical-species right. Adding a crop is coordinated through a
 * HarvestFooterNotifierEventArgs sent on a UI notifier. A CanSave round decides whether adding is
 * allowed. A Save round lets the listener cancel or preset and lock the species. A SaveSuccess
 * round reports the new entity's id after the modal input form is accepted. The same args object
 * is reused across the Save and SaveSuccess rounds, so values set by the listener carry over.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Harvest
{

	/// <summary>
	/// Lookup de cultures reçoltables
	/// </summary>
	public class LookupHarvestModule : Lanlavik.PV.Common.Lookup.LookupModuleBase<LookupHarvestModule, LookupHarvest, LookupHarvestView, Guid, LookupHarvestFilter, LookupHarvestFilterView>
	{
		#region Metadonnées

		/// <summary>
		/// Binds the AddHarvestCommand name to the static callback below; the callback reaches the
		/// module through e.EntityView.
		/// </summary>
		public static readonly ViewCommandProperty<LookupHarvestModule> AddHarvestCommandProperty
			= new ViewCommandProperty<LookupHarvestModule>("AddHarvestCommand", AddHarvestCommandProperty_Execute);
		#endregion
		#region Propriétés

		#region AddHarvestCommand
		/// <summary>
		/// Action d'ajout de culture récoltable
		/// </summary>
		public ViewCommand AddHarvestCommand { get { return GetValue<ViewCommand>(AddHarvestCommandProperty); } }
		/// <summary>
		/// Callback
		/// </summary>
		private static void AddHarvestCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupHarvestModule> e)
		{
			// The listener fills this object in place; CancelAdd, BotanicalSpeciesId and
			// LockBotanicalSpecies are read back after Notify returns.
			HarvestFooterNotifierEventArgs footerNotifierEventArgs = new HarvestFooterNotifierEventArgs();
			footerNotifierEventArgs.NotifierLevel = FooterNotifierLevel.Save;
			e.EntityView.InstanceFor<UINotifier<HarvestFooterNotifierEventArgs>>(HarvestFooterNotifierDescriptions.HarvestFooterNotifierDescription).Notify(footerNotifierEventArgs);

			if (!footerNotifierEventArgs.CancelAdd)
			{
				// A fresh input module per click; Add creates the current item whose
				// HarvestDescription is put in edit mode before the species is preset.
				InputHarvestModule module = new Harvest.InputHarvestModule();

				module.CurrentItems.Add();
				module.CurrentItems.CurrentItem.HarvestDescription.BeginEdit();

				module.CurrentItems.CurrentItem.HarvestDescription.BotanicalSpeciesId = footerNotifierEventArgs.BotanicalSpeciesId;

				// The detail control binds to the module's CurrentItems, so edits in the form land
				// on the item created above.
				var inputHarvestDetailControl = new InputHarvestDetailControl() { DataContext = module.CurrentItems };

				UIModalForm inputHarvestForm = new UIModalForm(module, inputHarvestDetailControl, ApplicationResources.Instance.GetString("Core.Harvest.InputHarvestForm.NewHarvestTitle"));
				// The lock is applied after the form is built but before ShowDialog, so the
				// species field opens read-only.
				if (footerNotifierEventArgs.LockBotanicalSpecies)
					module.CurrentItems.CurrentItem.BotanicalSpeciesOverrideRightType = RightType.ReadOnly;

				var result = inputHarvestForm.ShowDialog(false);

				if (result == Lanlavik.Windows.DialogResult.Ok)
				{
					// Only an accepted dialog whose item received a non-empty id is reported; an
					// Ok result with Guid.Empty sends no SaveSuccess.
					if (module.CurrentItems.CurrentItem.Id != Guid.Empty)
					{
						// Reuses the Save-round args, so the listener also sees the species values
						// it supplied earlier.
						footerNotifierEventArgs.NotifierLevel = FooterNotifierLevel.SaveSuccess;
						footerNotifierEventArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id;
						e.EntityView.InstanceFor<UINotifier<HarvestFooterNotifierEventArgs>>(HarvestFooterNotifierDescriptions.HarvestFooterNotifierDescription).Notify(footerNotifierEventArgs);
					}
				}
			}
		}
		#endregion

		#region CanAddOverrideRightType
		/// <summary>
		/// Vérifie si l'utilisateur a le droit d'ajouter une culture récoltable
		/// </summary>
		public RightType CanAddOverrideRightType
		{
			get
			{
				// Recomputed on each read: a CanSave notification asks the listener whether adding
				// is possible.
				HarvestFooterNotifierEventArgs footerNotifierEventArgs = new HarvestFooterNotifierEventArgs();
				footerNotifierEventArgs.NotifierLevel = FooterNotifierLevel.CanSave;

				this.InstanceFor<UINotifier<HarvestFooterNotifierEventArgs>>(HarvestFooterNotifierDescriptions.HarvestFooterNotifierDescription).Notify(footerNotifierEventArgs);

				// Both conditions must hold for FullControl; if the listener leaves CanExecute
				// false, the result is None whatever the function right says.
				if (footerNotifierEventArgs.CanExecute && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "35"))
					return RightType.FullControl;
				else
					return RightType.None;
			}
		}

		#endregion
		#region BotanicalSpeciesOverrideRightType
		/// <summary>
		/// Vérifie si l'utilisateur a le droit de modifier l'espèce botanique
		/// </summary>
		public RightType BotanicalSpeciesOverrideRightType
		{
			get
			{
				// With EditableFromList input, the species cannot be changed, so None is returned;
				// every other input kind gives FullControl.
				if (Params.InputKind == Lanlavik.PV.Common.Lookup.InputKinds.EditableFromList)
					return RightType.None;
				else
					return RightType.FullControl;
			}
		}
		#endregion
		#region FilterVisibility
		/// <summary>
		/// Visibilité sur les filtres
		/// </summary>
		public Visibility FilterVisibility
		{
			get
			{
				// Collapsed rather than Hidden, so the filter area takes no layout space when
				// IsFilterShown is false.
				if (Params.IsFilterShown)
					return Visibility.Visible;
				else
					return Visibility.Collapsed;
			}
		}
		#endregion
		#endregion
		#region Constructeur(s)

		/// <summary>
		/// Lookup de cultures récoltables
		/// </summary>
		public LookupHarvestModule()
		{
			// Rétablissement de la sélection en cas d'erreur.
			ItemsProperty.Created += ItemsProperty_Created;
			// The handler is registered for the species lookup attached to this filter's
			// BotanicalSpeciesIds property, so that lookup's initialization is tuned from here.
			LookupBotanicalSpeciesModule.LookupEvents[LookupHarvestFilterView.BotanicalSpeciesIdsProperty].Initialize += LookupHarvestModule_Initialize;
		}

		#endregion
		#region Méthodes

		#region LookupHarvestModule_Initialize
		/// <summary>
		/// Initialisation de la lookup
		/// </summary>
		private void LookupHarvestModule_Initialize(object sender, InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.Crop.LookupBotanicalSpeciesFilter> e)
		{
			// Remarque : Nécessité du test de application si sélection depuis le source list
			if (e.FilterParams != null)
			{
				// When filter parameters are passed in, only the data is loaded and any typed
				// filter text is cleared.
				e.Params.LoadingLevel = LoadingLevel.LoadingDataOnly;
				e.Params.FilterValue = string.Empty;
			}
			else if (e.CurrentTrigger == InitializeTrigger.NewFilter)
			{
				// Without filter parameters, a NewFilter trigger uses LoadingOnly; other triggers
				// keep the lookup's own loading level.
				e.Params.LoadingLevel = LoadingLevel.LoadingOnly;
			}
		}
		#endregion

		private void ItemsProperty_Created(object sender, ListPropertyEventArgs<LookupHarvestView> e)
		{
			// Selects the first row only when no key is already selected, so an existing selection
			// is kept.
			if (this.SelectedKeys == null || !this.SelectedKeys.Any())
				this.Items.MoveCurrentToFirst();
		}

		#region KeyToEntity
		/// <summary>
		/// Récupère l'entité correpondante à la clé
		/// </summary>
		protected override LookupHarvest KeyToEntity(Guid key)
		{
			// Resolves a single key through the same data provider that LoadEntities uses.
			return this.InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).GetEntity(key);
		}
		#endregion

		#region ViewToText
		/// <summary>
		/// Récupère le libellé de l'entité
		/// </summary>
		protected override string ViewToText(LookupHarvestView view)
		{
			return view.Entity.Name;
				
		}
		#endregion

		#region LoadEntities
		/// <summary>
		/// Récupère les entités à afficher
		/// </summary>
		protected override IEnumerable<LookupHarvest> LoadEntities()
		{
			// The wait cursor is stopped before violations are raised, so a thrown business result
			// does not leave it shown.
			Hourglass.StartWait();

			BusinessResult businessResult;
			// Params.UpdatingEntity is passed as the query; any violations come back in
			// businessResult.
			var result = this.InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).GetEntities(Params.UpdatingEntity, out businessResult);

			Hourglass.StopWait();

			if (businessResult.HasViolations())
				this.ThrowBusinessResult(businessResult);
			return result;
		}
		#endregion

		#region ClearFilters
		/// <summary>
		/// Effectue l'action de réinitialisation des filtres
		/// </summary>
		public override void ClearFilters()
		{
			// Suppression des filtres de caractéristiques.
			Params.HarvestKinds = HarvestKinds.None;
		}
		#endregion

		#region Filter
		/// <summary>
		/// Effectue l'action de filtrage des entités
		/// </summary>
		protected override IEnumerable<LookupHarvestView> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
		{
			// prise en compte du message d'erreur pour le filtre sur le code cultivable à la saisie.
			options.WithErrorMessage = param.Criteria.ToString().Length >=
			                           this.Params.Entity.FilterValueMinLength;

			// For example, with a minimum length of 3, criteria "ab" leaves WithErrorMessage false
			// and "abc" sets it true; the base filter then does the matching and fills
			// autocompletion.
			return base.Filter(param, options, out autocompletion);
		}
		#endregion
		#endregion
	}
}
