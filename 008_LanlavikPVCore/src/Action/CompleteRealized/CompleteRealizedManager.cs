/*
 * Links realized actions to matching planned actions through a completion dialog. The dialog opens
 * in two ways: on demand for the selected realized actions through Command, or at most once per
 * addition when the action being added is realized. BeginAddAction resets that once-per-addition
 * flag, and CompleteCurrentAddingAction defers TryCompleteCurrentAction to the dispatcher.
 * DelayPlannedPlotsRemoval stores a planned action and a set of realized support ids, which
 * RemovePlannedPlots later consumes and Cancel discards. When their CompleteRealizedWithPlanned
 * setting is off, both static entry points return false and Command is disabled.
 */
using System.Collections.Generic;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Data;
using SortedIdSet = System.Collections.Generic.SortedSet<System.Guid>;
using System.Linq;
using Lanlavik.Windows;
using System;
using System.Windows.Threading;

namespace Lanlavik.PV.Core.Action.CompleteRealized
{
	/// <summary>
	/// Gère une action réalisée en synchronisant son état et les informations de ses supports avec l'action prévue associée.<br/>
	/// </summary>
	public class CompleteRealizedManager
	{
		/// <summary>
		/// Set once completion has been scheduled for the current addition and cleared only by
		/// BeginAddAction, so one addition prompts at most once.
		/// </summary>
		private bool _completeRealizedOnAddingDone;

		/// <summary>
		/// Filled by DelayPlannedPlotsRemoval together with _realizedSupportIds; a null value makes
		/// RemovePlannedPlots do nothing.
		/// </summary>
		private Lanlavik.PV.Common.Action.Action _plannedActionSource;
		private System.Collections.Generic.HashSet<System.Guid> _realizedSupportIds;

		public InputActionModule Parent { get; private set; }

		/// <summary>
		/// None disables both Command and CompleteCurrentAddingAction; Update is returned whenever
		/// the action settings enable CompleteRealizedWithPlanned.
		/// </summary>
		public Lanlavik.Rights.RightType RightType
		{
			get
			{
				if (!Parent.ActionSettings.ActionDomainSettings.CompleteRealizedWithPlanned)
					return Lanlavik.Rights.RightType.None;

				return Lanlavik.Rights.RightType.Update;
			}
		}

		public CompleteRealizedManager(InputActionModule parent)
		{
			this.Parent = parent;
			this.Command = new Lanlavik.Windows.Input.DelegateCommand(this.ExecuteCommand, this.CanExecuteCommand);
		}

		public Lanlavik.Windows.Input.DelegateCommand Command { get; private set; }

		/// <summary>
		/// Example: two realized actions of the same farm group, selected while the module is idle,
		/// give true; adding a third from another farm group gives false.
		/// </summary>
		private bool CanExecuteCommand(object parameter)
		{
			if (this.RightType == Lanlavik.Rights.RightType.None)
				return false;

			if (this.Parent.CanUserAddAction == false)
				return false;

			if (this.Parent.CurrentItems?.SelectedItems == null)
				return false;

			if (this.Parent.CurrentItems.SelectedItems.Count == 0)
				return false;

			// The module may be idle or linking, but a current item that is itself linking still
			// blocks the command.
			if (this.Parent.EditState != Lanlavik.Data.EditState.None && this.Parent.EditState != Lanlavik.Data.EditState.Linking)
				return false;

			if (this.Parent.CurrentItems.CurrentItem != null && this.Parent.CurrentItems.CurrentItem.EditState == Lanlavik.Data.EditState.Linking)
				return false;

			if (!this.Parent.CurrentItems.SelectedItems.Any(item => item.ActionDescription.CurrentActionStatus == ActionStatuses.Realized)) // on veut au moins une action réalisée
				return false;

			if (!this.Parent.CurrentItems.SelectedItems.Select(item => item.ActionDescription.FarmGroupId).AllEqual()) // on veut uniquement des actions dans une même ferme
				return false;

			return true;
		}

		private void ExecuteCommand(object parameter)
		{
			// Selected actions that are not realized are dropped here, so only realized entities
			// reach the dialog.
			var realizeds = this.Parent.CurrentItems.SelectedItems
				.Where(item => item.ActionDescription.CurrentActionStatus == ActionStatuses.Realized)
				.Select(item => item.Entity)
				.ToList();

			// DateTime.MinValue lets every realized action pass the date filter, and the dialog
			// opens even when no planned action matches.
			CompleteRealizedManager.Execute(this.Parent, realizeds, DateTime.MinValue, true, true);
		}

		public void BeginAddAction()
		{
			_completeRealizedOnAddingDone = false;
		}

		public void Cancel()
		{
			_plannedActionSource = null;
			_realizedSupportIds = null;
		}

		/// <summary>
		/// CurrentItem is dereferenced without a null check, so a current item must exist when this
		/// is called.
		/// </summary>
		public void CompleteCurrentAddingAction()
		{
			if (this.RightType == Lanlavik.Rights.RightType.None)
				return;

			if (this.Parent.CurrentItems.CurrentItem.IsAdding == false)
				return;

			if (_completeRealizedOnAddingDone)
				return;

			if (this.Parent.CurrentItems.CurrentItem.ActionDescription.CurrentActionStatus != ActionStatuses.Realized)
				return;

			if (this.Parent.CurrentItems.CurrentItem.ActionDescription.OperationId == Guid.Empty)
				return;

			if (this.Parent.CurrentItems.CurrentItem.ActionPlots.Count == 0)
				return;

			// The flag is raised before scheduling, so repeated calls during the same addition
			// queue only one dialog.
			_completeRealizedOnAddingDone = true;

			// BeginInvoke runs the dialog after the current call returns instead of inside it.
			Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() =>
			{
				CompleteRealizedManager.TryCompleteCurrentAction(this.Parent);
			}), DispatcherPriority.Normal);
		}

		public void DelayPlannedPlotsRemoval(Lanlavik.PV.Common.Action.Action planned, System.Collections.Generic.HashSet<System.Guid> realizedSupportIds)
		{
			_plannedActionSource = planned;
			_realizedSupportIds = realizedSupportIds;
		}

		public void RemovePlannedPlots()
		{
			if (_plannedActionSource == null)
				return;

			Lanlavik.PV.Common.Action.Action planned = CompleteRealizedModule.RemovePlannedPlots(this.Parent.InstanceFor<InputActionModule>(InputActionModule.ModaleDescription), _plannedActionSource, _realizedSupportIds);
			// A surviving planned action is refreshed in place; a null result sends its id as
			// removed so RefreshData reruns the search.
			if (planned != null)
				CompleteRealizedManager.RefreshData(this.Parent, new HashSet<Guid>() { _plannedActionSource.Id }, null);
			else // l'action a été supprimé (toutes ses parcelles ont été supprimés), elle ne fait plus partie de la liste des actions de la ferme
				CompleteRealizedManager.RefreshData(this.Parent, null, new HashSet<Guid>() { _plannedActionSource.Id });

			// Clears the stored pair so a second call does nothing.
			Cancel();
		}

		/// <summary>
		/// Only ids still present in the module's list are acted on; ids outside it are ignored.
		/// </summary>
		private static void RefreshData(InputActionModule module, HashSet<Guid> updatedActionIds, HashSet<Guid> removedActionIds)
		{
			// on veut savoir si l'action courante existe toujours
			HashSet<Guid> currentIds = new HashSet<Guid>(module.CurrentItems.Select(item => item.Id));

			// s'il faut supprimer l'action en cours, il faut relancer la recherche
			if (removedActionIds != null && removedActionIds.Any(id => currentIds.Contains(id)))
			{
				// The current id is read before the reload so that the same action can be selected
				// again afterwards.
				Guid currentId = module.CurrentItems.CurrentItem.Id;
				module.RefreshData(null, null, true, false, false);
				module.SetSelection(new HashSet<Guid>() { currentId }, currentId, item => item.Id);
			}
			else
			{
				if (updatedActionIds != null) // mise à jour du stock / consommation des produits dans la liste des actions
				{
					// Example: updated ids {A, B} with a list holding {B, C} reload only B; an
					// empty intersection reloads nothing.
					HashSet<Guid> currentUpdatedIds = new HashSet<Guid>(updatedActionIds.Where(id => currentIds.Contains(id)));
					if (currentUpdatedIds.Count != 0)
						module.ReloadProperties(currentUpdatedIds);
				}
			}
		}

		/// <summary>
		/// Ouvre la modale de complétion des actions réalisées à partir des actions prévues.
		/// </summary>
		/// <returns>true si au moins une action a été complétée</returns>
		public static bool Execute(InputActionModule actionModule, IReadOnlyList<Lanlavik.PV.Common.Action.Action> realizeds, DateTime minActionDateUtc, bool showEvenIfNoPlanned, bool reloadModuleAfter)
		{
			if (!SettingsManager.GetSettings<Lanlavik.PV.Common.Settings.ActionSettings>().ActionDomainSettings.CompleteRealizedWithPlanned)
				return false;

			// Keeps realized actions whose UTC start date is on or after minActionDateUtc; if none
			// remain, no dialog is built.
			realizeds = realizeds
				.Where(item => ActionRule.IsRealized(item))
				.Where(item => ActionRule.GetUtcStartingDate(item) >= minActionDateUtc)
				.ToList();

			if (realizeds.Count == 0)
				return false;

			using (CompleteRealizedForm form = new CompleteRealizedForm(actionModule))
			{
				Lanlavik.Data.BusinessResult result = form.LoadData(realizeds);
				actionModule.CheckBusinessResult(result);
				if (!result.IsSuccess)
					return false;

				// With showEvenIfNoPlanned false, the dialog is skipped when the current item has
				// no planned action.
				if (!showEvenIfNoPlanned && form.Module.CurrentItem.PlannedActions.Count == 0)
					return false;

				form.ShowDialog();

				// Updated realized and planned ids are merged into one set, and deleted planned
				// ids are passed as removed ids.
				if (reloadModuleAfter)
					CompleteRealizedManager.RefreshData(actionModule, new HashSet<Guid>(form.Module.RealizedUpdatedIds.Concat(form.Module.PlannedUpdatedIds)), form.Module.PlannedDeletedIds);

				// True only when the dialog completed at least one action.
				return form.Module.CompletionCount != 0;
			}
		}

		/// <summary>
		/// Propose de compléter l'action réalisée en cours d'ajout à partir des actions prévues.
		/// </summary>
		/// <returns>true si l'action a été complétée</returns>
		public static bool TryCompleteCurrentAction(InputActionModule actionModule)
		{
			if (!SettingsManager.GetSettings<Lanlavik.PV.Common.Settings.ActionSettings>().ActionDomainSettings.CompleteRealizedWithPlanned)
				return false;

			// The action being added is passed as the only element of the list.
			List<Lanlavik.PV.Common.Action.Action> realizeds = actionModule.CurrentItems.CurrentItem.UpdatingEntity.Clone().Yield().ToList();

			using (CompleteRealizedForm form = new CompleteRealizedForm(actionModule))
			{
				// The realized list is hidden because only one action is shown, and the next
				// button gets its own text key and icon.
				form.RealizedActionsVisibility = Visibility.Collapsed;
				form.SetNextButton("Core.Action.InputActionForm.OK", "IconeValide");

				Lanlavik.Data.BusinessResult result = form.LoadData(realizeds);
				actionModule.CheckBusinessResult(result);
				if (!result.IsSuccess)
					return false;

				// Unlike Execute, this method never shows the dialog when no planned action
				// matches.
				if (form.Module.CurrentItem.PlannedActions.Count == 0)
					return false;

				// The module is not refreshed here, unlike in Execute.
				form.ShowDialog(false);

				return form.Module.CompletionCount != 0;
			}
		}
	}
}
