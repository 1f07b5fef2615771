using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Action.ActionModalHelper
{
	/// <summary>
	/// Classe qui permet de rajouter une action dans une intervention déjà existante.
	/// </summary>
	public class AddActionModalHelper<TModule, TEntity, TEntityView> : ActionModalHelper<TModule, TEntity, TEntityView>
		where TEntity : class
		where TEntityView : EntityViewBase<TEntity>, IActionSupportInfo
		where TModule : PVModule<TEntity, TEntityView>
	{
		/// <summary>
		/// Builds the input module for a new action on the chosen plots; the selection is read
		/// before the dialog opens so PostTreatement can compare it with the saved plots.
		/// </summary>
		protected override InputActionModule PrepareData(TModule tModule)
		{
			// Empty when nothing is multi-selected, which makes the single-support shortcut in
			// PostTreatement unreachable for a lone current item.
			OriginalSupportIds = new List<Guid>(tModule.CurrentItems.SelectedItems.Select(x => x.SupportId));

			List<Guid> plotsId = new List<Guid>();

			// Si on est en multiselection on recupère les plot id de la sélection, sinon on prend le plot sur lequel on est positionné.
			if (!tModule.CurrentItems.SelectedItems.Any())
			{
				// A non-selectable current item leaves plotsId empty, so AddActionFromPlot is
				// called with no plot.
				if (tModule.CurrentItems.CurrentItem.IsSelectable)
				{
					plotsId.Add(tModule.CurrentItems.CurrentItem.PlotId);
				}
			}
			else
			{
				// Items that are not selectable are dropped, so plotsId may be shorter than
				// OriginalSupportIds.
				plotsId = tModule.CurrentItems.SelectedItems.Where(item => item.IsSelectable).Select(item => item.PlotId).ToList();
			}

			// Only a non-empty default operation overrides the module's value; otherwise whatever
			// was already set is kept.
			if (!GuidHelper.IsNullOrEmpty(ActionModalParameter.DefaultOperationId))
			{
				this.InputActionModule.DefaultOperationId = ActionModalParameter.DefaultOperationId;
			}

			// Pour que l'interface d'ajout d'action s'ouvre directement avec les actions saisies à la date associé à l'intervention on cherche la date des
			// dernière action.
			DateTime? lastActionDate = SearchLastInputActionDate(tModule);

			// Actions are always entered against plots here, whatever the support kind of the
			// listed interventions.
			this.InputActionModule.AddActionFromPlot(plotsId, ActionModalParameter.OperationKinds, SupportKinds.Plot, lastActionDate);

			return this.InputActionModule;
		}

		/// <summary>
		/// Runs after the dialog closes; nothing is touched in the list unless the save went
		/// through.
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
				// The saved action's supports, not the original selection, decide which
				// interventions receive it.
				Common.Action.Action newAction = this.InputActionModule.CurrentItems.CurrentItem.Entity;
				List<Guid> selectedSupportIds = new List<Guid>(this.InputActionModule.CurrentItems.CurrentItem.ActionPlots.Select(x => x.SupportId));

				// force add new input action to original plot
				AddedSupportIds = new List<Guid>(this.InputActionModule.CurrentItems.CurrentItem.ActionPlots.Select(x => x.SupportId));

				// case add action on same plot as original intervention
				if (OriginalSupportIds.Count == 1 && selectedSupportIds.Count == 1 && GuidHelper.IsEqual(OriginalSupportIds[0], selectedSupportIds[0]))
				{
					// Fast path: exactly one original support equal to the one saved support means
					// only the current intervention needs the action.
					if (tModule.CurrentItems.CurrentItem.Actions != null)
					{
						AddSupportAction(tModule.CurrentItems.CurrentItem, newAction);
					}

					return;
				}

				// Ajouter l'action dans les interventions correspondantes au différent supports.

				// ATTENTION : Ne pas appeler de commande sur la ActionView de l'intervention tant que toutes les actions ne sont pas ajoutées,
				// autrement le tri sélectionne l'une des actions qui ne viennent d'être ajoutées pouvant ainsi générer des erreurs de synchronisation
				// de la liste des interventions et de la couche d'accès aux données.
				foreach (TEntityView entityView in tModule.CurrentItems)
				{
					// Interventions whose action list is null are skipped rather than created.
					if (selectedSupportIds.Contains(entityView.SupportId) && entityView.Actions != null)
					{
						// Checking by id keeps the action from being attached twice to the same
						// intervention.
						if (entityView.Actions.FirstOrDefault(it => GuidHelper.IsEqual(it.Id, newAction.Id)) == null)
						{
							AddSupportAction(entityView, newAction);
						}
					}
				}

				// on selectionne l'action de l'intervention courante
				if (tModule.CurrentItems.CurrentItem.Actions != null)
				{
					// Selection happens only after every intervention has the action, per the
					// warning above the loop.
					ActionView newActionToSelect = tModule.CurrentItems.CurrentItem.Actions.FirstOrDefault(action => GuidHelper.IsEqual(action.Id, newAction.Id));
					if (newActionToSelect != null)
					{
						tModule.CurrentItems.CurrentItem.Actions.MoveCurrentTo(newActionToSelect);
					}
				}
			}
		}
	}
}
