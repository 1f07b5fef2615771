using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Action.ActionModalHelper
{
	/// <summary>
	/// Classe qui permet de dupliquer une action dans une intervention déjà existante.
	/// </summary>
	public class DuplicateActionModalHelper<TModule, TEntity, TEntityView> : ActionModalHelper<TModule, TEntity, TEntityView>
		where TEntity : class
		where TEntityView : EntityViewBase<TEntity>, IActionSupportInfo
		where TModule : PVModule<TEntity, TEntityView>
	{
		/// <summary>
		/// Prepares a copy of an existing action; if that action is not in the list, the module is
		/// returned without a duplicate and the dialog opens on its previous state.
		/// </summary>
		protected override InputActionModule PrepareData(TModule tModule)
		{
			ActionView actionView = GetDuplicatingActionView(tModule, ActionModalParameter.DuplicatedAction.Id);

			if (actionView != null)
			{
				// Both save flags are false, so the copy is only prepared here and is persisted by
				// the dialog's save.
				DuplicateActionParams duplicateActionParams = new DuplicateActionParams
				{
					BeginSave = false,
					DuplicatedAction = ActionModalParameter.DuplicatedAction,
					InitializeActionLookups = true,
					EndSave = false
				};

				DateTime? lastActionDate = SearchLastInputActionDate(tModule);

				// Loads the operation and first plot into the caches before duplicating, so
				// DuplicateAction and its lookups find them.
				CompleteCaches(actionView);

				BusinessResult businessResult = new BusinessResult();

				this.InputActionModule.DuplicateAction(duplicateActionParams, actionView, lastActionDate, businessResult);

				// Errors reported by DuplicateAction are surfaced here before the UI updates below
				// run.
				this.InputActionModule.CheckBusinessResult(businessResult);

				// Correction IP-034DRF
				// La mise à jour de UpdateBurryingModeDelays est nécessaire pour que l'UI de modification de l'action soit affichée correctement.
				// bien qu'il soit très préférable d'appeler plus de manière dissociée ces méthode dans la couche métier, l'appel est réalisé ici dans le but de contourner
				// le problème avec une correction la plus basse, mais ayant le même impact qu'une résolution métier.
				this.InputActionModule.UpdateBurryingModeDelays();
				// Assumes DuplicateAction left a current item; it is dereferenced without a null
				// check.
				this.InputActionModule.CurrentItems.CurrentItem.UpdateFertiProperties();
			}

			return this.InputActionModule;
		}

		/// <summary>
		/// Same attach-and-select sequence as adding an action, using the duplicated entity from
		/// the dialog.
		/// </summary>
		protected override void PostTreatement(TModule tModule)
		{
			if (!tModule.Manager.SaveExecutedDefault(this))
			{
				return;
			}

			// Récupérer l'ensemble des actions qui ont été rajoutées à l'intervention.
			if (this.InputActionModule.CurrentItems.CurrentItem != null
				&& !GuidHelper.IsNullOrEmpty(this.InputActionModule.CurrentItems.CurrentItem.Id))
			{
				// Prépare les actions selectionnées
				var selectedSupportIds = new List<Guid>(this.InputActionModule.CurrentItems.CurrentItem.ActionPlots.Select(x => x.SupportId));

				// force add new input action to original plot
				AddedSupportIds = new List<Guid>(this.InputActionModule.CurrentItems.CurrentItem.ActionPlots.Select(x => x.SupportId));

				// case add action on same plot as original intervention
				if (OriginalSupportIds.Count == 1
					&& selectedSupportIds.Count == 1
					&& GuidHelper.IsEqual(OriginalSupportIds[0], selectedSupportIds[0]))
				{
					// OriginalSupportIds is not set in this class, so it must come from the base
					// class for this comparison to work.
					if (tModule.CurrentItems.CurrentItem.Actions != null)
					{
						AddSupportAction(tModule.CurrentItems.CurrentItem, this.InputActionModule.CurrentItems.CurrentItem.Entity);
					}

					return;
				}

				// Ajouter l'action dans les interventions correspondantes aux différents supports.

				// ATTENTION : Ne pas appeler de commande sur la ActionView de l'intervention tant que toutes les actions ne sont pas ajoutées,
				// autrement le tri sélectionne l'une des actions qui ne viennent d'être ajoutées pouvant ainsi générer des erreurs de synchronisation
				// de la liste des interventions et de la couche d'accès aux données.
				foreach (TEntityView entityView in tModule.CurrentItems)
				{
					// Only interventions on the saved supports get the copy; the id check skips
					// ones already holding it.
					if (selectedSupportIds.Contains(entityView.SupportId))
					{
						if (entityView.Actions != null
							&& entityView.Actions.FirstOrDefault(it => GuidHelper.IsEqual(it.Id, this.InputActionModule.CurrentItems.CurrentItem.Entity.Id)) == null)
						{
							AddSupportAction(entityView, this.InputActionModule.CurrentItems.CurrentItem.Entity);
						}
					}
				}

				// on selectionne l'action de l'intervention courante
				if (tModule.CurrentItems.CurrentItem.Actions != null)
				{
					// Selecting last avoids the sort picking one of the just-added actions while
					// the list is still being filled.
					ActionView newActionToSelect = tModule.CurrentItems.CurrentItem.Actions.FirstOrDefault(action => GuidHelper.IsEqual(action.Id, this.InputActionModule.CurrentItems.CurrentItem.Entity.Id));
					if (newActionToSelect != null)
					{
						tModule.CurrentItems.CurrentItem.Actions.MoveCurrentTo(newActionToSelect);
					}
				}
			}
		}

		/// <summary>
		/// Looks in the current intervention first, then in every listed intervention; the first
		/// match wins and null means not found.
		/// </summary>
		private static ActionView GetDuplicatingActionView(TModule tModule, Guid actionId)
		{
			ActionView actionView = null;

			// Null-conditional access covers both a missing current item and a null action list.
			ActionView tmpActionView = tModule.CurrentItems.CurrentItem?.Actions?.FirstOrDefault(
				x => GuidHelper.IsEqual(x.Entity.Id, actionId));

			if (tmpActionView != null)
			{
				actionView = tmpActionView;
			}

			if (actionView == null)
			{
				foreach (TEntityView entityView in tModule.CurrentItems)
				{
					// Null entity views or action lists in the list are stepped over instead of
					// throwing.
					tmpActionView = entityView?.Actions?.FirstOrDefault(
						x => GuidHelper.IsEqual(x.Entity.Id, actionId));

					if (tmpActionView != null)
					{
						actionView = tmpActionView;
						// Stops at the first intervention holding the action; later copies with
						// the same id are ignored.
						break;
					}
				}
			}

			return actionView;
		}

		protected override DialogResult ShowModal(TModule tModule)
		{
			// The mode is set just before showing so the dialog opens in duplicate mode even
			// though PrepareData built it as a normal action.
			this.InputActionModule.CurrentItems.CurrentItem.ActionMode = ActionModes.Duplicate;
			return base.ShowModal(tModule);
		}

		/// <summary>
		/// Only the first plot of the action is cached; an action with no plots makes First throw.
		/// </summary>
		private void CompleteCaches(ActionView actionView)
		{
			var operationFilter = new LookupOperationFilter
			{
				IdsToLoad = new HashSet<Guid>(new Guid[] { actionView.ActionDescription.OperationId }),
				DataKinds = DataKinds.Plot,
				LoadingLevel = LoadingLevel.Cache,
				OperationInfoLevels = Common.List.Operation.OperationInfoLevels.Operation |
									  Common.List.Operation.OperationInfoLevels.Product |
									  Common.List.Operation.OperationInfoLevels.DeclaredFlows
			};
			var syncOperationResult = this.InputActionModule.LookupOperationDataProviderDescription.GetEntities(operationFilter);
			// A failed operation load is checked before the plot load is attempted.
			this.InputActionModule.CheckBusinessResult(syncOperationResult);

			var plotDataProvider = this.InputActionModule.LookupPlotDataProviderDescription;
			var plotFilter = new LookupPlotFilter
			{
				IdsToLoad = new HashSet<Guid> { actionView.ActionPlots.First().PlotId },
				LoadingLevel = LoadingLevel.Cache,
			};
			var syncPlotResult = plotDataProvider.GetEntities(plotFilter);
			this.InputActionModule.CheckBusinessResult(syncPlotResult);
		}
	}
}
