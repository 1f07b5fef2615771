using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Engine.Contracts;

namespace Lanlavik.PV.Core.Economic
{
	/// <summary>
	///   Module de mise à jour de la SAV
	/// </summary>
	public class UpdateSAVModule : UIItemModule<DefaultFilterSettings, DefaultFilterSettingsView>
	{
		#region Vues

		private string _updateAction;

		/// <summary>
		/// Type de l'upload
		/// </summary>
		public string UpdateAction
		{
			get { return _updateAction; }
			set { _updateAction = value; }
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateSAVModule"/> class.
		/// </summary>
		public UpdateSAVModule()
		{
			// Data is loaded before any handler is attached, so CurrentItem exists when the lookup
			// and view handlers first read it.
			LoadData();

			InitManagerEvents();

			InitLookupEvents();

			InitViewEvents();
		}

		#region CommandProperty PreviousHarvestYearCommand

		/// <summary>
		///   Identifie la commande <see cref="PreviousHarvestYearCommand" />.
		/// </summary>
		/// <value>Identifie la commande <see cref="PreviousHarvestYearCommand" />.</value>
		public static readonly ViewCommandProperty<UpdateSAVModule> PreviousHarvestYearCommandProperty = new ViewCommandProperty<UpdateSAVModule>(nameof(PreviousHarvestYearCommand), PreviousHarvestYearCommandProperty_Execute, PreviousHarvestYearCommandProperty_CanExecute);

		/// <summary>
		///   Obtient la commande <see cref="PreviousHarvestYearCommand" />.
		/// </summary>
		/// <value>Commande <see cref="PreviousHarvestYearCommand" />.</value>
		public ViewCommand PreviousHarvestYearCommand
		{
			get { return GetValue(PreviousHarvestYearCommandProperty); }
		}

		/// <summary>
		///   Obtient ou définit le fait que l'exécution de la commande soit autorisée.
		/// </summary>
		/// <param name="sender">La commande.</param>
		/// <param name="e">Arguments d'évènements</param>
		private static void PreviousHarvestYearCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<UpdateSAVModule> e)
		{
			// Enabled only when a harvest year is selected and it is not the first one the lookup
			// provider knows.
			e.CanExecute = e.EntityView.NavigationCanExecute(NavigationMode.Previous);
		}

		/// <summary>
		///   Exécute l'action liée à la commande.
		/// </summary>
		/// <param name="sender">La commande.</param>
		/// <param name="e">Arguments d'évènements</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Values validated upstream.")]
		private static void PreviousHarvestYearCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<UpdateSAVModule> e)
		{
			e.EntityView.NavigationExecute(NavigationMode.Previous);
		}
		#endregion CommandProperty PreviousHarvestYearCommand

		#region CommandProperty NextHarvestYearCommand

		/// <summary>
		///   Identifie la commande <see cref="NextHarvestYearCommand" />.
		/// </summary>
		/// <value>Identifie la commande <see cref="NextHarvestYearCommand" />.</value>
		public static readonly ViewCommandProperty<UpdateSAVModule> NextHarvestYearCommandProperty = new ViewCommandProperty<UpdateSAVModule>(nameof(NextHarvestYearCommand), NextHarvestYearCommandProperty_Execute, NextHarvestYearCommandProperty_CanExecute);

		/// <summary>
		///   Obtient la commande <see cref="NextHarvestYearCommand" />.
		/// </summary>
		/// <value>Commande <see cref="NextHarvestYearCommand" />.</value>
		public ViewCommand NextHarvestYearCommand
		{
			get { return GetValue(NextHarvestYearCommandProperty); }
		}

		/// <summary>
		///   Obtient ou définit le fait que l'exécution de la commande soit autorisée.
		/// </summary>
		/// <param name="sender">La commande.</param>
		/// <param name="e">Arguments d'évènements</param>
		private static void NextHarvestYearCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<UpdateSAVModule> e)
		{
			// Enabled only when a harvest year is selected and it is not the last one the lookup
			// provider knows.
			e.CanExecute = e.EntityView.NavigationCanExecute(NavigationMode.Next);
		}

		/// <summary>
		///   Exécute l'action liée à la commande.
		/// </summary>
		/// <param name="sender">La commande.</param>
		/// <param name="e">Arguments d'évènements</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Values validated upstream.")]
		private static void NextHarvestYearCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<UpdateSAVModule> e)
		{
			e.EntityView.NavigationExecute(NavigationMode.Next);
		}
		#endregion CommandProperty NextHarvestYearCommand

		/// <summary>
		/// Initialise les événements de la vue pour le fonctionnement du module de saisie
		/// </summary>
		private void InitViewEvents()
		{
			// Récupération des événements nécessaires sur la campagne et la liste des sociétés
			DefaultFilterSettingsView.CompanyIdsProperty.ItemsChanged += CompanyIdsProperty_ItemsChanged;

			// Mise à jour des commandes de navigation si le champ HarvestYearId est modifié
			DefaultFilterSettingsView.HarvestYearIdProperty.Changed += HarvestYearIdProperty_Changed;
		}

		/// <summary>
		/// Initialise les événements du manager pour le fonctionnement du module de saisie
		/// </summary>
		private void InitManagerEvents()
		{
			Manager.SaveExecuted += Manager_SaveExecuted;
		}

		/// <summary>
		/// Initialise les événements des lookups pour le fonctionnement du module de saisie
		/// </summary>
		private void InitLookupEvents()
		{
			LookupHarvestYearModule.LookupEvents[DefaultFilterSettingsView.HarvestYearIdProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;
			LookupFarmModule.LookupEvents[DefaultFilterSettingsView.FarmIdsProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;
			LookupFarmGroupModule.LookupEvents[DefaultFilterSettingsView.FarmGroupIdsProperty].Initialize += InputDefaultFilterSettingsModule_Initialize;
		}

		/// <summary>
		/// Met à jour les commandes de navigation après le changement de campagne agricole.
		/// </summary>
		/// <param name="sender">L'expéditeur.</param>
		/// <param name="e">Arguments d'événements.</param>
		private void HarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DefaultFilterSettings, DefaultFilterSettingsView, Guid> e)
		{
			((ExtendedCommand)PreviousHarvestYearCommand).Refresh();
			((ExtendedCommand)NextHarvestYearCommand).Refresh();
		}

		/// <summary>
		/// Modifie les exploitations automatiquement après une modification du champs sociétés.
		/// </summary>
		/// <param name="sender">L'expéditeur.</param>
		/// <param name="e">Arguments d'événements.</param>
		private void CompanyIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<Guid> e)
		{
			// With no current company list, no farm is removed.
			if (e.CurrentItems == null)
			{
				return;
			}

			// The list is copied with ToList because farms are removed from FarmIds inside the
			// loop.
			foreach (Guid farmId in CurrentItem.FarmIds.ToList())
			{
				// Récupération de l'exploitation, exploitation non récupérable en cas de copier/coller d'un raccourci complet sur celui ci
				LookupFarm farm = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(farmId);

				// Retrait de l'exploitation si sa société n'est plus sélectionnée
				if (farm != null && !e.CurrentItems.Contains(farm.CompanyId))
				{
					// A farm the provider cannot return stays in the list, because only a resolved
					// farm can be checked against the selected companies.
					CurrentItem.FarmIds.Remove(farm.Id);
				}
			}
		}

		/// <summary>
		/// Lorsqu'on initialsie les lookups.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs{LookupFarmGroupFilter}"/> instance containing the event data.</param>
		private void InputDefaultFilterSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
		{
			// Farm group lookups load lazily and, when companies are chosen, are limited to those
			// companies.
			e.Params.LoadingLevel = LoadingLevel.Lazy;

			if (CurrentItem != null && CurrentItem.CompanyIds != null)
			{
				e.Params.CompanyIds = CurrentItem.CompanyIds.ToList();
			}
		}

		/// <summary>
		/// Lorsqu'on initialsie les lookups.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs{LookupFarmFilter}"/> instance containing the event data.</param>
		private void InputDefaultFilterSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
		{
			// Farm lookups are limited to the selected companies in the same way as farm groups.
			e.Params.LoadingLevel = LoadingLevel.Lazy;

			if (CurrentItem != null && CurrentItem.CompanyIds != null)
			{
				e.Params.CompanyIds = CurrentItem.CompanyIds.ToList();
			}
		}

		/// <summary>
		/// Lorsqu'on initialsie les lookups.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs{LookupHarvestYearFilter}"/> instance containing the event data.</param>
		private void InputDefaultFilterSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
		{
			// When filter criteria are present, the harvest-year lookup loads rich data and
			// filters on the criteria text.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Rich;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else
			{
				// With no criteria, lazy loading is set only when the lookup is triggered from the
				// LookUp path, and other triggers keep their defaults.
				if (e.CurrentTrigger == InitializeTrigger.LookUp)
				{
					e.Params.LoadingLevel = LoadingLevel.Lazy;
				}
			}
		}

		/// <summary>
		/// Chargement des données
		/// </summary>
		public void LoadData()
		{
			if (PVContextManager.DefaultFilterSettings != null)
			{
				// Works on a copy so edits in this window do not change the shared default filter
				// held by PVContextManager.
				CurrentEntity = new DefaultFilterSettings();
				CurrentEntity.Copy(PVContextManager.DefaultFilterSettings);
			}
			else
			{
				BusinessResult result;

				// With no filter in context, the user-profile default filter is loaded, and the
				// business result is not checked here.
				CurrentEntity = ServiceProviderHelper<ISettingsService>.Instance.LoadDefaultFilter(PVContextLevel.UserProfil, out result);
			}

			CurrentItem.BeginEdit();

			// The flag is inverted on every load, so its value after loading is the opposite of
			// the stored setting.
			CurrentItem.DisplayOnlyVisibleInList = !CurrentItem.DisplayOnlyVisibleInList;
		}

		/// <summary>
		/// Sauvegarde des données
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Lanlavik.Windows.Data.ExecutedEventArgs"/> instance containing the event data.</param>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			Wait wait = new Wait();
			BusinessResult result = new BusinessResult();

			// The progress maximum equals the number of selected farms, and each pass through the
			// loop advances it by one.
			wait.Start(WaitOptions.StartDelayed, CurrentEntity.FarmIds.Count, string.Empty, string.Empty);

			try
			{
				// Nombre de ligne traitées
				var rowsTreated = 1;

				// Farms are read only from the lookup cache, so Find can return null for an id
				// that is not cached.
				List<LookupFarm> farms = this.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntitiesInCache(CurrentEntity.FarmIds, out List<Guid> farmIdsNotInCache);
				foreach (var farmId in CurrentEntity.FarmIds)
				{
					// Gestion de l'affichage de l'attente
					wait.Status = ApplicationResources.Instance.GetString("Core.Economic.UpdateSAVForm.WaitStatusMessage", rowsTreated, CurrentEntity.FarmIds.Count);

					// GuidHelper.IsEqual does the id comparison.
					var farm = farms.Find(item => GuidHelper.IsEqual(item.Id, farmId));

					// Ne pas recalculer la SAV de la structure d'achat car le calcul en cascade se répercute forcémént sur les structures associées
					if (GuidHelper.IsNullOrEmpty(farm.PurchaseFarmId))
					{
						// Any other action value falls through without a call, and the result
						// keeps its previous value.
						switch (UpdateAction)
						{
							case "Stock":
								result = ServiceProviderHelper<IStockEngine>.Instance.InvalidateStocks(new List<Guid> { farmId }, CurrentEntity.HarvestYearId);

								break;
							case "EconomicItem":
								result = ServiceProviderHelper<IEconomicSAVService>.Instance.ComputeSuppliesPrices(new List<Guid> { farmId }, CurrentEntity.HarvestYearId);
								// The economic values result is merged into the supply prices
								// result, so together they report a failure from either call.
								result.Merge(ServiceProviderHelper<IEconomicSAVService>.Instance.ComputeEconomicValues(new List<Guid> { farmId }, CurrentEntity.HarvestYearId));

								break;
						}
					}

					// Progress advances for skipped purchasing structures too, so the count
					// reaches the number of farms.
					wait.ProgressOne();
					rowsTreated++;
				}
			}
			finally
			{
				wait.Stop();

				// Only the result of the last farm handled is checked, because each recalculation
				// replaces the previous result.
				if (result.IsSuccess)
				{
					// The run is traced only after a successful result.
					TraceUpdateSAV();

					// Message indiquant que la mise à jour est terminée
					string message = ApplicationResources.Instance.GetString(FormattableString.Invariant($"Core.Economic.UpdateSAVForm.{UpdateAction}MessageOK"));
					DialogBox.ShowMessage(message, System.Windows.MessageBoxButton.OK);
				}
				else
				{
					// Message indiquant que la mise à jour a échoué
					string message = ApplicationResources.Instance.GetString(FormattableString.Invariant($"Core.Economic.UpdateSAVForm.{UpdateAction}MessageNOK"));
					DialogBox.ShowMessage(message, System.Windows.MessageBoxButton.OK);
				}
			}
		}

		/// <summary>
		/// Logs the chosen farm ids joined with " - " and the harvest year id under an event name
		/// that includes the action.
		/// </summary>
		private void TraceUpdateSAV()
		{
			TraceEventParameters param = new TraceEventParameters();
			param.SetProperty("Exploitations", string.Join(" - ", CurrentEntity.FarmIds));
			param.SetProperty("Campagne", CurrentEntity.HarvestYearId.ToString());
			Trace.TrackEvent("Recalcul SAV " + UpdateAction, param);
		}

		/// <summary>
		/// Définit la campagne à afficher.
		/// </summary>
		/// <param name="harvestYearId">Identifiant de la campagne.</param>
		private void SetCurrentHarvestYearId(Guid harvestYearId)
		{
			// Editing starts only when the harvest year actually changes, and the Changed handler
			// then refreshes both navigation commands.
			if (CurrentItem.HarvestYearId != harvestYearId)
			{
				CurrentItem.BeginEdit();
				CurrentItem.HarvestYearId = harvestYearId;
			}
		}

		/// <summary>
		///   Indique si la navigation dans la campagne est autorisée.
		/// </summary>
		/// <param name="navigateMode">Type de navigation.</param>
		/// <returns>Vrai si la navigation dans la campagne est autorisée; sinon Faux.</returns>
		private bool NavigationCanExecute(NavigationMode navigateMode)
		{
			bool result = false;

			// Without a selected harvest year, both navigation directions are disabled.
			if (!GuidHelper.IsNullOrEmpty(CurrentItem.HarvestYearId))
			{
				if (navigateMode == NavigationMode.Previous)
				{
					result = !InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsFirstHarvestYear(CurrentItem.HarvestYearId, true);
				}
				else
				{
					result = !InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsLastHarvestYear(CurrentItem.HarvestYearId, true);
				}
			}

			return result;
		}

		/// <summary>
		///   Calcule la campagne suivante/précédente.
		/// </summary>
		/// <param name="navigateMode">Type de navigation.</param>
		private void NavigationExecute(NavigationMode navigateMode)
		{
			// The previous or next year is found through the provider, and SetCurrentHarvestYearId
			// ignores a result equal to the current year.
			Guid harvestYearId = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(CurrentItem.HarvestYearId, navigateMode, true);

			SetCurrentHarvestYearId(harvestYearId);
		}
	}
}
