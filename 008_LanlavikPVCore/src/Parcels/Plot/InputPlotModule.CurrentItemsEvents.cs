/*
 * Handles the list events of the plot collection CurrentItems: preview hooks for deleting, adding,
 * inserting and changing the current plot, the matching after-hooks, and a sort-change handler.
 * Preview handlers veto an operation by setting e.Handled, mostly when a save through SavePlots or
 * Manager.SaveExecutedDefault fails or the user does not confirm. After-handlers then rebuild
 * derived state such as CurrentPlots (via GetCurrentPlots), total surfaces, map aspects and the
 * legend. Changing the current plot also carries cadastral changes from the main plot over to
 * traceability plots, using the deep copy kept in _lastMainPlot as the earlier state. Flags such
 * as IsCutting, IsMerging, IsAssociatingTrace and FreezeDetailsNavigation suppress saving or
 * nested navigation while a compound operation runs.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Collections.Specialized;
using System.Linq;
using System;
using static Lanlavik.Windows.DialogBox;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Core.Parcels.Islet;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : Lanlavik.PV.Core.UIEntityForm.PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>
	{
		private void CurrentItemsProperty_DeleteItems(object sender, DeleteItemsEventArgs<PlotView> e)
		{
			// When no plot remains, the harvest-year lookup is emptied.
			if (CurrentItems.Count == 0)
			{
				AvailableLookupHarvestYearDataProvider.Clear();
			}

			// Gathers every remaining plot whose actions reference a deleted plot through an
			// ActionPlot. A plot matching several deleted plots is added once per match, which
			// only repeats the null assignment below.
			List<PlotView> mainPlots = new List<PlotView>();
			foreach (PlotView deletedPlot in e.DeleteItems)
			{
				mainPlots.AddRange(CurrentItems.Where((PlotView currentItem) =>
				                 {
					                 return currentItem.Entity.Actions != null && currentItem.Entity.Actions.Any((Common.Action.Action action) =>
					                 {
						                 return action.ActionPlots.Select((ActionPlot actionPlot) =>
						                 {
							                 return actionPlot.PlotId;
						                 }).Contains(deletedPlot.Id);
					                 });
				                 }));
			}

			foreach (PlotView item in mainPlots)
			{
				// Setting Actions to null stops these plots' action lists from referencing deleted
				// plots.
				item.Entity.Actions = null;
			}

			// The current plot's Actions view is refreshed when its entity was one of those just
			// cleared.
			if (CurrentItems.CurrentItem != null && mainPlots.Select((PlotView plotView) => plotView.Id).Contains(CurrentItems.CurrentItem.Id) && CurrentItems.CurrentItem.Actions != null)
			{
				CurrentItems.CurrentItem.Actions.Refresh();
			}

			// CurrentPlots is rebuilt unless the first deleted item was deleted while cancelling
			// an edit.
			if (e.DeleteItems.Count != 0 && e.DeleteItems.First().IsCancelingEdit)
			{
			}
			else
			{
				GetCurrentPlots();
			}

			InitializeTotalSurfaces();
			if (IsMapMode)
			{
				List<Guid> mapObjectIdList = new List<Guid>();
				// For deleted plots with PVPlotKindId 4, the main plot they point to through
				// MainPlotId is looked up in the list. Its map object id is collected so that
				// RefreshMapAspects redraws it. Main plots that are missing or have no map object
				// are skipped.
				foreach (Guid plotId in from plot in e.DeleteItems where plot.PlotCrop.PVPlotKindId == 4 select plot.PlotCrop.MainPlotId)
				{
					PlotView itemToRemove = CurrentItems.FirstOrDefault((PlotView f) => f.Id == plotId);
					if (itemToRemove != null && !itemToRemove.MapObjectId.IsNullOrEmpty())
					{
						mapObjectIdList.Add(itemToRemove.MapObjectId);
					}
				}

				RefreshMapAspects(mapObjectIdList);
			}

			_speSpreadingSurface.Deleted(e.DeleteItems);
			_zntSpreadingSurface.Deleted(e.DeleteItems);
			PlantingPlotOperations.Deleted(e.DeleteItems);
			// During a merge the associated PAC plot specifications are not deleted.
			if (!IsMerging)
			{
				// #191297 (#180454#note-6) Suppression des spécifications des plots PAC associés
				DeletePACAssociatedPlotSpecifications(e.DeleteItems.Select((PlotView item) => item.Id).ToList());
			}

			RefreshLegend();
		}

		private void CurrentItemsProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<PlotView> e)
		{
			List<PlotView> stackSelectedItem = null;
			// Saving and confirmation only happen when the delete is not cancelable, neither the
			// current list item nor the current detail plot is cancelling an edit, and no trace
			// association is running.
			if (!IsDeleteCancelable && CurrentPlots.CurrentItem != null && ((OwnedEditableObjectBase) CurrentItems.CurrentItem).IsCancelingEdit == false && !((OwnedEditableObjectBase) (CurrentPlots.CurrentItem as PlotView)).IsCancelingEdit && !IsAssociatingTrace)
			{
				Common.Parcels.Plot.PVPlotKinds currentPlotKind = CurrentItems.CurrentItem.PlotCrop.PVPlotKind;
				// The save is skipped only for a physical unit that is being added, unless it is
				// being modified and is not among the deleted items. For example, a freshly added
				// physical unit that is itself deleted is discarded without saving.
				if (currentPlotKind != Common.Parcels.Plot.PVPlotKinds.PhysicalUnit || !CurrentItems.CurrentItem.IsAdding || (CurrentItems.CurrentItem.IsModifying && !e.DeleteItems.Contains(CurrentItems.CurrentItem)))
				{
					// With several plots selected, the selection is copied so that IsSelected can
					// be set again after the save.
					if (CurrentItems.SelectedItems.Count > 1)
					{
						stackSelectedItem = new List<PlotView>();
						stackSelectedItem.AddRange(CurrentItems.SelectedItems);
					}

					// A failed save vetoes the deletion.
					e.Handled = !Manager.SaveExecutedDefault(sender);
					if (stackSelectedItem.IsNotNullOrEmpty())
					{
						foreach (PlotView item in stackSelectedItem)
						{
							item.IsSelected = true;
						}
					}
				}

				if (!e.Handled && e.DeleteItems.Count > 0)
				{
					if (!IsCutting && !IsMerging && !IsAssociatingTrace)
					{
						// Outside cut, merge and trace association, the user must answer Yes; any
						// other answer vetoes the deletion and returns.
						e.Handled = (DialogBox.ShowDeletingWarning(new PlotDeleteManager(e.DeleteItems).GetDeleteRequestMessage(false)) != MessageBoxResult.Yes);
						if (e.Handled)
						{
							return;
						}

						// A second save is queued on the current dispatcher, so it runs only after
						// this handler returns.
						Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => Manager.SaveExecutedDefault(this)));
						ClearDiagnosisColumn();
						foreach (PlotView plotView in e.DeleteItems)
						{
							// Each deleted physical unit attached to an islet has its surface
							// subtracted from that islet, with PlotUnit and IsletUnit passed
							// along. For example, a plot surface of 2.5 is sent as -2.5.
							if (plotView.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.PhysicalUnit && !plotView.PlotDescription.IsletId.IsNullOrEmpty())
							{
								InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).UpdateIsletSurface(plotView.PlotDescription.IsletId.Value, -plotView.PlotSurfaces.Surface.Value, PlotUnit, IsletUnit);
							}
						}
					}

					// Ids of selected deleted plots whose PVPlotKindId is 1.
					var mainSelectedIds = new HashSet<Guid>(e.DeleteItems.Where(item => item.IsSelected && item.PlotCrop.PVPlotKindId == 1).Select(item => item.Id));
					// Non-physical-unit plots whose MainPlotId is one of those ids are collected.
					// The unselected ones are then removed from the list directly.
					List<PlotView> intraToRemove = CurrentItems.Where(item => item.PlotCrop.PVPlotKind != Common.Parcels.Plot.PVPlotKinds.PhysicalUnit && mainSelectedIds.Contains(item.PlotCrop.MainPlotId)).ToList();
					PlotView oldCurrentView = CurrentItems.CurrentItem;
					foreach (PlotView intraPlot in intraToRemove)
					{
						if (!intraPlot.IsSelected)
						{
							CurrentItems.Remove(intraPlot);
						}
					}

					// Removing items can leave no current item. In that case the previous current
					// plot is restored, unless it was one of the child plots just collected.
					if (CurrentItems.CurrentItem == null && oldCurrentView != null && !intraToRemove.Contains(oldCurrentView))
					{
						CurrentItems.MoveCurrentTo(oldCurrentView);
					}
				}
			}

			if (!e.Handled)
			{
				// While an edit is being cancelled, the plot that was current before is reselected
				// if it is still listed, and then CurrentPlots is rebuilt.
				if (IsCancelingEdit && OldCurrentItem != null && CurrentItems.Contains(OldCurrentItem))
				{
					CurrentItems.MoveCurrentTo(OldCurrentItem);
				}

				GetCurrentPlots();
			}
		}

		private void CurrentItemsProperty_PreviewAddItem(object sender, PreviewAddItemEventArgs<PlotView> e)
		{
			// Adding is refused, and the row edit cancelled, when the filter has no harvest year.
			_stopwatch = Stopwatch.StartNew();
			ClearDiagnosisColumn();
			if (((FilterBase) PlotFilter).DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
			{
				e.ListView.CancelEdit();
				e.Handled = true;
				return;
			}

			// A trace add forces the kind to DOCTraceability, and an undefined kind defaults to
			// PhysicalUnit.
			if (IsTraceToAdd)
			{
				PVPlotKindToAdd = Common.Parcels.Plot.PVPlotKinds.DOCTraceability;
			}

			if (PVPlotKindToAdd == Common.Parcels.Plot.PVPlotKinds.NotDefined)
			{
				PVPlotKindToAdd = Common.Parcels.Plot.PVPlotKinds.PhysicalUnit;
			}

			if (PVPlotKindToAdd == Common.Parcels.Plot.PVPlotKinds.PhysicalUnit)
			{
				// Before a physical unit is added, the current plot is saved.
				// IsCurrentCycleChanged is forced to true so that SavePlots actually saves, and a
				// failed save vetoes the add.
				if (CurrentItems.CurrentItem != null)
				{
					IsCurrentCycleChanged = true;
					e.Handled = !SavePlots();
					IsCurrentCycleChanged = false;
				}
			}
			else
			{
				IsCurrentCycleChanged = false;
			}

			if (!e.Handled)
			{
				e.NewItem.IsVisibleInMaster = true;
			}

			// OnAddingPlot runs even when the add was vetoed.
			OnAddingPlot(PVPlotKindToAdd);
		}

		private void CurrentItemsProperty_AddItem(object sender, AddItemEventArgs<PlotView> e)
		{
			AddPlot();
		}

		private void CurrentItemsProperty_PreviewInsertItem(object sender, PreviewInsertItemEventArgs<PlotView> e)
		{
			ClearDiagnosisColumn();
			// Inserted plots are made visible in the master list, the same as added ones.
			e.NewItem.IsVisibleInMaster = true;
		}

		private void CurrentItemsProperty_InsertItem(object sender, InsertItemEventArgs<PlotView> e)
		{
			AddPlot();
		}

		private void CurrentItemsProperty_PreviewCurrentItemChange(object sender, PreviewCurrentItemChangeEventArgs<PlotView> e)
		{
			// _isCurrentItemChange is set when CurrentDiagnosis equals 256 or the category is
			// Drugs. It is cleared in map mode when nothing is selected on the map. The change is
			// vetoed if SavePlots fails.
			if ((long)CurrentDiagnosis == 256L || CurrentDiagnosisCategory == DiagnosisCategory.Drugs)
			{
				_isCurrentItemChange = true;
			}

			if (IsMapMode && PVMapEngine != null && PVMapEngine.Content.Selection.Count == 0)
			{
				_isCurrentItemChange = false;
			}

			e.Handled = !SavePlots();
		}

		private bool SavePlots()
		{
			// Returns true when nothing needs saving. A save happens only when no
			// compound-operation flag is set and IsCurrentCycleChanged is true. The flag is then
			// reset even when the plot is not recordable, and the save result is returned.
			bool isHandled = true;
			if (!IsCutting && !IsMerging && !IsSeparatingTrace && !IsAssociatingTrace && !IsCreatingObjectFromTrace && !IsSecondaryDeleting && !IsUndersownPlotDeleting && !IsDeletingSelectedItems)
			{
				if (IsCurrentCycleChanged)
				{
					if (IsRecordable)
					{
						isHandled = Manager.SaveExecutedDefault(CurrentItems);
					}

					IsCurrentCycleChanged = false;
				}
			}

			return isHandled;
		}

		/// <summary>
		/// Met à jour l'interface utilisateur en fonction de l'item courant.
		/// </summary>
		/// <param name="sender">Object à l'origine de l'événement.</param>
		/// <param name="e">Informations sur l'événement.</param>
		private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<PlotView> e)
		{
			// La variable CurrentPVPlotKind est notifié en premier car des control dans le plot control doivent être visibles
			CurrentPVPlotKind = Common.Parcels.Plot.PVPlotKinds.NotDefined;
			if (e.NewCurrentItem != null)
			{
				CurrentPVPlotKind = e.NewCurrentItem.PlotCrop.PVPlotKind;
			}

			// The old current plot is remembered for reselection on cancel, and its actions are
			// unselected.
			if (e.OldCurrentItem != null)
			{
				OldCurrentItem = e.OldCurrentItem;
				if (!EnumerableHelper.IsNullOrEmpty(e.OldCurrentItem.Actions))
				{
					e.OldCurrentItem.Actions.UnselectAll();
				}
			}

			// FreezeDetailsNavigation is held during this block, so a nested call of this handler
			// skips the rebuild. It must be reset at the end, or details navigation stays frozen.
			if (!FreezeDetailsNavigation)
			{
				FreezeDetailsNavigation = true;
				GetCurrentPlots(e.NewCurrentItem);
				if (CurrentItems.CurrentItem != null)
				{
					// Only the plot whose Id matches the current one gets IsCurrentItem 1. Every
					// other plot is reset to 0, and the value is written only when it is not
					// already 0.
					foreach (PlotView item in CurrentItems)
					{
						if (item.Id == CurrentItems.CurrentItem.Id)
						{
							item.IsCurrentItem = 1;
						}
						else if (item.IsCurrentItem != 0)
						{
							item.IsCurrentItem = 0;
						}
					}

					MoveToMainOrSecondaryPlot();
				}

				// With an empty list, or no current item while the delete is not cancelable, the
				// CurrentPlots source list is cleared through a cast to List<PlotView>.
				if (CurrentItems.Count == 0)
				{
					((List<PlotView>) CurrentPlots.SourceCollection).Clear();
				}

				FreezeDetailsNavigation = false;
			}

			if (CurrentItems.CurrentItem == null && !IsDeleteCancelable)
			{
				((List<PlotView>) CurrentPlots.SourceCollection).Clear();
			}

			UpdateDeleteSecondaryPlotRightType(PlotSettings);
			UpdateSelectedPlotCount();
			if (CurrentItems.CurrentItem == null)
			{
				EmptyRightType = RightType.Ask;
			}
			else
			{
				EmptyRightType = RightType.Authorized;
			}

			// Tab index 10 falls back to tab 0 when the new current plot is not a physical unit.
			if (CurrentTabControlIndex == 10 && e.NewCurrentItem != null && e.NewCurrentItem.PlotCrop.PVPlotKind != Common.Parcels.Plot.PVPlotKinds.PhysicalUnit)
			{
				CurrentTabControlIndex = 0;
			}

			// Diagnosis and Mileos business results for the current plot are recomputed only when
			// their per-plot dictionaries exist, and each first clears previous results.
			if (_dicDiagnosticBRByPlot != null && CurrentItems.CurrentItem != null)
			{
				ClearBusinessResult();
				CurrentItemCheckDiagnosisBR(CurrentItems.CurrentItem.Id, true, CurrentDiagnosis);
			}

			if (_dicMileosBRByPlot != null && CurrentItems.CurrentItem != null)
			{
				ClearBusinessResult();
				CurrentItemCheckMileosBR(CurrentItems.CurrentItem.Id, true);
			}

			SetCurrentIntraPlot();
			AffectSecondaryPlotCadastral(e.NewCurrentItem);
		}

		private void SaveLastMainPlot(Lanlavik.PV.Common.Parcels.Plot.Plot plot)
		{
			// Only physical units are deep-copied. A null or other kind leaves _lastMainPlot
			// unchanged.
			if (plot?.PlotCrop?.PVPlotKindId == (int)Common.Parcels.Plot.PVPlotKinds.PhysicalUnit)
			{
				_lastMainPlot = plot.DeepCopy();
			}
		}

		private void AffectSecondaryPlotCadastral(PlotView currentPlotView = null)
		{
			SaveLastMainPlot(currentPlotView?.Entity);
			PlotView mainPlotView = null;
			// The last physical unit found in CurrentPlots is taken as the main plot.
			foreach (PlotView plotView in (System.Collections.IEnumerable) CurrentPlots)
			{
				if (plotView != null && plotView.PlotCrop?.PVPlotKindId == (int)Common.Parcels.Plot.PVPlotKinds.PhysicalUnit)
				{
					mainPlotView = plotView;
				}
			}

			// Mets à jour le cadastre des plots secondaires
			if (IsCurrentCycleChanged == false)
			{
				if (mainPlotView?.UpdatingEntity?.PlotCadastralPlots != null)
				{
					List<PlotView> secondaries = ListSecondaryToUpdateCadastral();
					if (secondaries.Any())
					{
						// PlotRule.ListCadastralToUpdate compares _lastMainPlot with the main
						// plot's UpdatingEntity for the traceability plots, and returns per-plot
						// cadastral additions and deletions.
						List<CadastralToUpdate> listCadastralToUpdate = PlotRule.ListCadastralToUpdate(_lastMainPlot,
																															mainPlotView.UpdatingEntity,
																															new PlotCollection(secondaries.Select((PlotView item) => item.Entity)));
						if (listCadastralToUpdate?.Count > 0)
						{
							foreach (PlotView plotView in secondaries)
							{
								CadastralToUpdate cadastralToUpdate = listCadastralToUpdate.FirstOrDefault(item => item.Plot.Id.IsEqual(plotView.Id));

								// Ajout des plots cadastraux
								if (cadastralToUpdate != null)
								{
									LoadPlotCadastralPlots(plotView);
									UpdatePlotViewCadastral(plotView, cadastralToUpdate);
								}
							}

							// _lastMainPlot is dropped after changes are applied, so the next
							// comparison starts from a new copy.
							_lastMainPlot = null;
						}
					}
				}
			}
		}

		private static void UpdatePlotViewCadastral(PlotView plotView, CadastralToUpdate cadastralToUpdate)
		{
			// Added cadastral links are deep-copied into the view. Links whose CadastralPlot.Id is
			// listed as deleted are removed, and ids that are not found are ignored.
			if (cadastralToUpdate.AddedPlotCadastralPlots?.Count > 0)
			{
				foreach (PlotCadastralPlot plotCadastralPlot in cadastralToUpdate.AddedPlotCadastralPlots)
				{
					plotView.PlotCadastralPlots.AddEntity(plotCadastralPlot.DeepCopy());
				}
			}

			// Suppression des plots cadastraux
			if (cadastralToUpdate.DeletedCadastralPlotIds?.Count > 0)
			{
				foreach (Guid deletedPlotId in cadastralToUpdate.DeletedCadastralPlotIds)
				{
					PlotCadastralPlotView cadastralPlotView = plotView.PlotCadastralPlots.FirstOrDefault(item => Equals(item.Entity.CadastralPlot.Id, deletedPlotId));
					if (cadastralPlotView != null)
					{
						plotView.PlotCadastralPlots.Remove(cadastralPlotView);
					}
				}
			}
		}

		private List<PlotView> ListSecondaryToUpdateCadastral()
		{
			// Returns an empty list when CurrentPlots is null. Otherwise it returns the
			// Traceability plots, each with its cadastral plots loaded first.
			List<PlotView> secondaries = new List<PlotView>();
			if (CurrentPlots != null)
			{
				foreach (PlotView plotView in (System.Collections.IEnumerable) CurrentPlots)
				{
					if (plotView != null && plotView.PlotCrop?.PVPlotKindId == (int)Common.Parcels.Plot.PVPlotKinds.Traceability)
					{
						LoadPlotCadastralPlots(plotView);
						secondaries.Add(plotView);
					}
				}
			}

			return secondaries;
		}

		protected override void OnShowModale(ShowModaleEventArgs e)
		{
			// Before the modal is shown, the diagnosis business results of the current plot are
			// recomputed.
			if (_dicDiagnosticBRByPlot != null && CurrentItems.CurrentItem != null)
			{
				ClearBusinessResult();
				CurrentItemCheckDiagnosisBR(CurrentItems.CurrentItem.Id, true, CurrentDiagnosis);
			}

			base.OnShowModale(e);
		}

		private void InputPlotModule_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_currentSortDescriptions == null)
			{
				_currentSortDescriptions = new SortDescriptionCollection();
			}

			// Sort changes are mirrored into _currentSortDescriptions only outside programmatic
			// sorting and list editing. Reset empties the copy, and Add appends only the first new
			// item, which is cast to SortDescription.
			if (!_isSorting && !CurrentItems.IsEditing)
			{
				// si reset des éléments d'un coup, on vide la collection de tri
				if (e.Action == NotifyCollectionChangedAction.Reset)
				{
					_currentSortDescriptions.Clear();
				}

				// si le sort est ajouté
				if (e.Action == NotifyCollectionChangedAction.Add)
				{
					_currentSortDescriptions.Add((SortDescription)e.NewItems[0]);
				}

				if (CurrentItems.SortDescriptions.Count > 0)
				{
					// While any sort is active, the visual common data is reinitialized at Loaded
					// priority.
					Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => InitializeVisualCommonData()), DispatcherPriority.Loaded);
				}
			}
		}
	}
}
