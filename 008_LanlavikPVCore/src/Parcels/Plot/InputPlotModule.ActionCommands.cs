/*
 * Provides the action commands of the plot input module: add, update, duplicate and split an
 * action on plots, plus the plot unit as a lookup. Adding saves pending edits first. It may swap
 * selected main plots for their undersown plots after asking the user, and it checks farm and unit
 * consistency before opening the add modal. It then puts back the selection it started with.
 * Update and duplicate open the same action modal in other modes, and splitting runs a separate
 * dialog and then refreshes the affected plots, the map and the diagnosis.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Xml.Serialization;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using static Lanlavik.Progiciel.Windows.Application;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.ActionModalHelper;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Action.Split;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Reporting;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
	{
		#region Input

		/// <summary>
		/// The command's state is tied to these property paths: whether the list is empty and
		/// whether the current item is being added.
		/// </summary>
		[DependOn("CurrentItems.IsEmpty")]
		[DependOn("CurrentItems.CurrentItem.IsAdding")]
		public ViewCommand AddActionCommand => GetValue(AddActionCommandProperty);

		/// <summary>
		/// Returns null to keep the current selection as it is, or a replacement list of plots to
		/// receive the new action; callers treat null as "no change".
		/// </summary>
		private List<InputPlot.PlotView> GetAddActionSelection()
		{
			// A single selected row that differs from the current plot of CurrentPlots means the
			// user picked another plot directly; that plot is used if it is a subplot or
			// undersown, and an external plot cancels any redirection.
			if (CurrentItems.SelectedItems.Count == 1 && CurrentPlots.CurrentItem as InputPlot.PlotView != CurrentItems.SelectedItems[0])
			{
				if (CurrentPlots.CurrentItem is InputPlot.PlotView currentPlot)
				{
					if (currentPlot.PlotCrop.PVPlotKind == PVPlotKinds.External)
					{
						return null;
					}
					if (currentPlot.PlotCrop.PVPlotKind == PVPlotKinds.SubPlot || currentPlot.PlotCrop.PVPlotKind == PVPlotKinds.Undersown)
					{
						return new List<InputPlot.PlotView> { currentPlot };
					}
				}
			}

			// Only main plots can be redirected to an undersown plot, so with no main plot in the
			// selection nothing changes.
			var mainItems = CurrentItems.SelectedItems.Where(item => item.PlotCrop.PVPlotKind == PVPlotKinds.Main).ToList();
			var mainPlotsIds = new HashSet<Guid>(mainItems.Select(item => item.Id));
			if (mainItems.Count == 0)
			{
				return null;
			}

			//  même si on a selectionné la parcelle précédente sous-semée, on refuse l'action si on a déjà selectionné la principale
			if (HasSelectedMainPlotActions())
			{
				return null;
			}

			// Undersown plots are searched in the whole list, not only the selection, and are
			// matched through MainPlotId to the selected main plots' ids.
			var undersownItems = CurrentItems.Where(item => item.PlotCrop.PVPlotKind == PVPlotKinds.Undersown && mainPlotsIds.Contains(item.PlotCrop.MainPlotId)).ToList();
			if (undersownItems.Count == 0)
			{
				return null;
			}

			// si on a un choix, on demande si l'utilisateur veut positionner l'action sur la parcelle précedente sous-semée ou sur la principale
			var buttons = new List<DialogButtonDescription>();
			buttons.Add(
				new DialogButtonDescription
				{
					Button = DialogHostFlags.Yes,
					Content = ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.AddActionPreviousUndersownChoice"),
					Icon = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeParcellePrecedente"),
					WindowDialogResult = true,
				});
			buttons.Add(
				new DialogButtonDescription
				{
					Button = DialogHostFlags.No,
					Content = ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.AddActionMainChoice"),
					Icon = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeParcellePrincipale"),
					WindowDialogResult = true,
				});
			// Both buttons close the dialog with a true result; the returned DialogResult tells
			// Yes (undersown) from No (main) apart.
			DialogResult result = DialogBox.ShowMessage(
			   ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.AddActionOnPreviousUndersownOrMain"),
			   buttons);

			if (result == DialogResult.Yes)
			{
				// laisse l'utilisateur cliquer sur la culture sous-semée
				return null;
			}

			// si on a choisi la parcelle de référence, on détermine la suite à envoyer (on conserve les parcelles sous-semées s'il y en a, sinon on prend la parcelle de référence)
			var selection = new List<InputPlot.PlotView>();
			var dicoUndersownItems = undersownItems.ToDictionary(item => item.PlotCrop.MainPlotId);

			// Each selected main plot with a matching undersown plot is replaced by that plot, and
			// non-main items are kept as they are. A main plot with no undersown match is left
			// out; for example, selecting main A (with undersown U) and subplot S gives [U, S].
			foreach (var item in CurrentItems.SelectedItems)
			{
				if (item.PlotCrop.PVPlotKind == PVPlotKinds.Main && dicoUndersownItems.ContainsKey(item.PlotCrop.MainPlotId))
				{
					selection.Add(dicoUndersownItems[item.PlotCrop.MainPlotId]);
				}
				else if (item.PlotCrop.PVPlotKind != PVPlotKinds.Main)
				{
					selection.Add(item);
				}
			}

			return selection;
		}

		/// <summary>
		/// True as soon as one selected main plot has actions, checked first on the loaded Actions
		/// collections and only then through IInputPlotService.HasActions for the selected ids.
		/// With no main plot selected, or a null service value, it returns false.
		/// </summary>
		private bool HasSelectedMainPlotActions()
		{
			bool result = false;
			var mainPlotItems = CurrentItems.SelectedItems.Where(item => item.PlotCrop.PVPlotKind == PVPlotKinds.Main);
			if (mainPlotItems.Any())
			{
				if (mainPlotItems.Any(item => item.Actions?.Count > 0))
				{
					result = true;
				}
				else
				{
					var selectionIds = mainPlotItems.Select(item => item.Id).ToList();
					var hasActionResult = ServiceProviderHelper<IInputPlotService>.Instance.HasActions(selectionIds);
					CheckBusinessResult(hasActionResult);
					if (hasActionResult?.Value != null && hasActionResult.Value.Any(item => item.Value))
					{
						result = true;
					}
					// on pourrait comprendre comme une erreur, mais pour l'instant on ne fait rien
				}
			}
			return result;
		}

		/// <summary>
		/// Add flow: save, ensure a selection, maybe redirect it, validate, open the add modal,
		/// then restore the selection.
		/// </summary>
		private static void AddActionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			Stopwatch sd = Stopwatch.StartNew();
			// A failed save stops the command before any selection or dialog change.
			if (!e.EntityView.Save())
			{
				return;
			}

			// With nothing selected, the current item becomes the selection; with no current item
			// either, the command does nothing.
			if (e.EntityView.CurrentItems.SelectedItems.Count == 0)
			{
				if (e.EntityView.CurrentItem == null)
				{
					return;
				}

				e.EntityView.CurrentItems.UpdateSelection(e.EntityView.CurrentItem.Yield(), Enumerable.Empty<InputPlot.PlotView>());
			}

			// Snapshot of the user's selection, restored at the end when the selection was
			// redirected.
			var currentSelection = e.EntityView.CurrentItems.SelectedItems.ToList();

			var selection = e.EntityView.GetAddActionSelection();
			if (selection != null)
			{
				// il faut s'assurer que tous les éléments selectionnés sont
				// visibles dans le master pour que l'indexation soit correcte et
				// que l'édition dans la modal se fasse sur la bonne parcelle
				if (e.EntityView.SetIsVisibleInMaster(selection, true))
				{
					e.EntityView.Refresh();
				}

				e.EntityView.SetSelection(new HashSet<Guid>(selection.Select(item => item.Id)), null, item => item.Id);
			}

			// The tab index is set before the modal opens and set again if the user cancels it.
			e.EntityView.CurrentTabControlIndex = 9;
			// Vérifie les droits sur l'action.
			// Interdit la création d'une action multi-éléments pour des parcelles de différentes exploitations.
			// Interdit la création d'une action multi-éléments pour des parcelles de différentes unités.
			bool selectedItemsByPlotFarm = false;
			bool selectedItemsByPlotDifferentUnitCode = false;
			// The farm and unit checks compare each selected plot against the current item, so
			// they only run when more than one plot is selected.
			if (e.EntityView.CurrentItems.SelectedItems != null && e.EntityView.CurrentItems.SelectedItems.Count > 1)
			{
				selectedItemsByPlotFarm = e.EntityView.CurrentItems.SelectedItems.Any(item => item.FarmGroupId != e.EntityView.CurrentItems.CurrentItem.FarmGroupId);

				selectedItemsByPlotDifferentUnitCode = e.EntityView.CurrentItems.SelectedItems.Any(item => item.PlotSurfaces.SurfaceUnitId != e.EntityView.CurrentItems.CurrentItem.PlotSurfaces.SurfaceUnitId);
			}

			// Vérification métier (pas de message si OK)
			var plotCheckingResult = PlotRule.CheckPlotsForAddAction(selectedItemsByPlotFarm, selectedItemsByPlotDifferentUnitCode);

			if (plotCheckingResult.IsSuccess)
			{
				// The command parameter, when given, must be an OperationKinds value; otherwise
				// the modal opens with Undefined.
				OperationKinds operationInfo = OperationKinds.Undefined;

				if (e.Parameter != null)
				{
					operationInfo = (OperationKinds)e.Parameter;
				}

				// The metric covers the time from the command start to just before the modal
				// opens, so time spent in the modal is not counted.
				sd.Stop();
				Lanlavik.Diagnostics.Trace.TrackMetric("Assolement_Modale_Intervention", sd.Elapsed.TotalSeconds);
				if (e.EntityView.ActionModalExecute(ActionModes.Add, new AddActionModalHelper<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>(), operationInfo) == DialogResult.Cancel)
				{
					// on repasse sur l'onglet des interventions calendaire si l'utilisateur a annulé la creation de l'intervention
					e.EntityView.CurrentTabControlIndex = 9;
				}
			}

			// Called whether or not the check succeeded, after the modal has closed in the success
			// case.
			e.EntityView.ThrowBusinessResult(plotCheckingResult);

			// The visibility and selection restore runs only when GetAddActionSelection replaced
			// the selection.
			if (selection != null)
			{
				if (e.EntityView.SetIsVisibleInMaster(selection.Where(item => !e.EntityView.GetIsVisibleInMaster(item)), false))
				{
					e.EntityView.Refresh();
				}

				e.EntityView.SetSelection(new HashSet<Guid>(currentSelection.Select(item => item.Id)), null, item => item.Id);
			}

		}

		#endregion

		#region Update

		[DependOn("ActionRightType")]
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.Actions.SelectionState")]
		[DependOn("CurrentItems.CurrentItem.Actions.IsEmpty")]
		public ViewCommand UpdateActionCommand => GetValue(UpdateActionCommandProperty);

		/// <summary>
		/// CanExecute is set only with write rights on actions; otherwise it keeps its default
		/// value.
		/// </summary>
		private static void UpdateActionCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e)
		{
			if (e.EntityView.ActionRightType == RightType.Write)
			{
				e.CanExecute = ActionSupportUIHelper.CanUpdateOrDuplicateOrSplitAction(e.EntityView.CurrentItems.CurrentItem);
			}
		}

		private static void UpdateActionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			// Update opens the shared action modal in Update mode with no operation kind.
			e.EntityView.ActionModalExecute(ActionModes.Update, new UpdateActionModalHelper<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>(), OperationKinds.Undefined);
		}

		#endregion

		#region Duplicate

		[DependOn("ActionRightType")]
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.Actions.SelectionState")]
		[DependOn("CurrentItems.CurrentItem.Actions.IsEmpty")]
		public ViewCommand DuplicateActionCommand => GetValue(DuplicateActionCommandProperty);

		private static void DuplicateActionCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e)
		{
			if (e.EntityView.ActionRightType == RightType.Write)
			{
				e.CanExecute = ActionSupportUIHelper.CanUpdateOrDuplicateOrSplitAction(e.EntityView.CurrentItems.CurrentItem);
			}
		}

		private static void DuplicateActionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			// The synthesis is initialised from the plot's current action before that action's
			// entity is passed to the modal as the source, with one copy requested.
			e.EntityView.InitActionSynthesis(e.EntityView.CurrentItems.CurrentItem.Actions.CurrentItem);
			e.EntityView.ActionModalExecute(ActionModes.Duplicate, new DuplicateActionModalHelper<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>() { DuplicationCount = 1 }, OperationKinds.Undefined, e.EntityView.CurrentItems.CurrentItem.Actions.CurrentItem.Entity);
		}

		#endregion

		#region Split Action

		[DependOn("ActionRightType")]
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.Actions.SelectionState")]
		[DependOn("CurrentItems.CurrentItem.Actions.IsEmpty")]
		public ViewCommand SplitActionCommand => GetValue(SplitActionCommandProperty);

		private static void SplitActionCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e)
		{
			if (e.EntityView.ActionRightType == RightType.Write)
			{
				e.CanExecute = ActionSupportUIHelper.CanUpdateOrDuplicateOrSplitAction(e.EntityView.CurrentItems.CurrentItem);
			}
		}

		private static void SplitActionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			// Unlike update and duplicate, splitting uses its own dialog rather than the action
			// modal.
			e.EntityView.SplitCurrentAction();
		}

		/// <summary>
		/// Opens the split dialog for the current plot's current action and, when it creates new
		/// actions, refreshes the plots that action covered. The dialog is disposed by the using
		/// block on every path.
		/// </summary>
		private void SplitCurrentAction()
		{
			using (SplitActionForm dialogForm = new SplitActionForm(CommonStates.OpenFromPlotState))
			{
				// Data is loaded by the current action's id with a clone of the default plot
				// filter settings; a failed load has already been reported by CheckBusinessResult,
				// so the method just returns.
				var loadResult = dialogForm.LoadData(CurrentItems.CurrentItem.Actions.CurrentItem.Id, PlotFilter.DefaultFilterSettings.Clone());
				CheckBusinessResult(loadResult);

				if (!loadResult.IsSuccess)
				{
					return;
				}

				// New actions produced by the split are proposed with the Near status before the
				// dialog is shown.
				dialogForm.Module.AdvisedNewStatus = ActionStatuses.Near;
				dialogForm.ShowDialog();

				// An empty NewActions list means nothing was split, so the plots and map stay
				// untouched.
				if (dialogForm.Module.NewActions.Count == 0)
				{
					return;
				}

				// les parcelles d'origine de l'action 
				var plotIds = new HashSet<Guid>(dialogForm.Module.OriginalAction.ActionPlots.Select(item => item.PlotId));

				// on garde les parcelles autres que celles d'origine, mais on supprime les actions qui leur sont associées
				// afin de les recalculer ensuite via les informations saisies dans la gestion des cultures
				foreach (var plot in this.CurrentItems)
				{
					// Only plots covered by the original action have their Actions cleared; the
					// other plots keep theirs.
					if (plotIds.Contains(plot.Id))
					{
						// On reset les actions non sauvegardés
						plot.SetValueWithoutEdit(InputPlot.PlotView.ActionsProperty, null);
					}
				}

				// Culture-level properties are reloaded only for the original action's plots.
				ReloadProperties(plotIds, Common.Parcels.Plot.PlotInfoLevels.Culture);

				// Update map aspect
				if (IsMapMode)
				{
					// Map aspects are refreshed only in map mode and for the three production
					// themes, using the map object of every plot in the list and skipping
					// Guid.Empty ids.
					if (CurrentTheme.Theme == Common.Map.Theme.PastProductions
						|| CurrentTheme.Theme == Common.Map.Theme.FutureProductions
						|| CurrentTheme.Theme == Common.Map.Theme.ProductionSituation)
					{
						RefreshMapAspects(this.CurrentItems.Select(item => item.MapObjectId).Where(item => item != Guid.Empty).ToList());
					}
				}

				// An active diagnosis is run again so that it reflects the split result.
				if (CurrentDiagnosis != DiagnosisKind.None)
				{
					RunDiagnosis(DiagnosisContext.InputPlot, CurrentDiagnosis);
				}
			}
		}


		#endregion

		#region Implementation IAcceptActionDirective

		/// <summary>
		/// Builds a new LookupUnit on each call from six fields of PlotUnit.
		/// </summary>
		public LookupUnit GetLookupPlotUnit()
		{
			return new LookupUnit()
			{
				Id = PlotUnit.Id,
				AnalysisDataIds = PlotUnit.AnalysisDataIds,
				Code = PlotUnit.Code,
				Conversion = PlotUnit.Conversion,
				Name = PlotUnit.Name,
				Symbol = PlotUnit.Symbol
			};
		}

		#endregion
	}
}
