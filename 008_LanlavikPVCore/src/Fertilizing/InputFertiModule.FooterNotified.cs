/*
 * Handles the footer "add" actions of the lookups on the fertilization plot screen, and keeps the
 * plot list's sort order and row display in step. Each footer handler receives a notifier level.
 * At CanExecute it decides whether adding is allowed. At Repository it fills the context the add
 * form gets, such as farm group and filter. At Execution it reloads the lookup cache for the newly
 * added entity and writes its id into the current plot or previous-input row. The unit handler
 * relies on the _is...LookupOpening flags to know which yield unit field to fill. AddSort restores
 * the saved sort and ensures fixed keys on name, main plot and plot kind image;
 * InitializeVisualCommonData reads that key order to hide repeated common fields on rows sharing a
 * main plot, and _isSorting keeps the collection-changed handler from reacting to AddSort's own
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.Farm;
using System.Windows;

namespace Lanlavik.PV.Core.Fertilizing
{
	public partial class InputFertiModule : PVModule<FertiPlot, InputFerti.FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, InputFerti.FertiPlotView>
	{
		#region Footer

		#region FooterNotifierLevelIndex5
		/// <summary>
		/// FooterNotifier pour le LookupSoilAnalysis
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FooterNotified_SoilAnalysis(object sender, Lanlavik.PV.Core.Analysis.SoilAnalysisFooterNotifierEventArgs e)
		{
			// A null argument is ignored, and any level not listed in the switch leaves the
			// arguments untouched.
			if (e != null)
			{
				switch (e.NotifierLevel)
				{
					//Gestion CanExecute Localisé
					case Lanlavik.PV.Common.FooterNotifierLevel.CanExecute:
						// Adding a soil analysis from this lookup is allowed with no right or farm
						// check.
						e.CanExecute = true;
						break;

					//Gestion Répérotiore
					case Lanlavik.PV.Common.FooterNotifierLevel.Repository:
						Lanlavik.PV.Common.Third.Farm.LookupFarm farm = null;
						// The farm is taken from the first farm id of the module's default filter.
						// With no farm filtered, farm stays null and the else branch sets
						// CancelAdd instead of passing a farm group.
						if (!FertiPlotFilter.DefaultFilterSettings.FarmIds.IsNullOrEmpty())
						{
							farm = LookupFarmDataProvider.GetEntity(FertiPlotFilter.DefaultFilterSettings.FarmIds[0]);
						}
						if (farm != null)
						{
							e.FarmGroupId = farm.FarmGroupId;
							e.IsAddedFromPlot = true;
						}
						else
						{
							e.CancelAdd = true;
						}
						break;

					//Gestion Execution
					case FooterNotifierLevel.Execution:
						// The cache is invalidated first so the load below fetches fresh data;
						// only the added analysis id is loaded, at header level.
						LookupSoilAnalysisDataProvider.Invalidate();
						Lanlavik.Data.BusinessResult result;
						Lanlavik.PV.Common.Analysis.SoilAnalysis.LookupSoilAnalysisFilter lookupsoilanalysisfilter = new Common.Analysis.SoilAnalysis.LookupSoilAnalysisFilter() { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = LoadingLevel.Header };
						LookupSoilAnalysisDataProvider.GetEntities(lookupsoilanalysisfilter, out result);

						// Both the plot view and its description are put in edit mode before the
						// soil analysis id is written to the description.
						CurrentItems.CurrentItem.BeginEdit();
						CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();

						CurrentItems.CurrentItem.FertiPlotDescription.SoilAnalysisId = e.AddedEntityId;
						// The reload result is checked only after the id has been assigned, so the
						// assignment happens whatever the load reported.
						CheckBusinessResult(result);
						break;
				}
			}
		}
		#endregion

		#region FooterNotifierLevelIndex6
		/// <summary>
		/// FooterNotifier pour le LookupUnit
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FooterNotified_Unit(object sender, Lanlavik.PV.Core.List.UnitFooterNotifierEventArgs e)
		{
			if (e != null)
			{
				// The unit lookup has no Repository step here; CanExecute is always true and
				// Execution hands the new id to UnitAddedByFooter.
				switch (e.NotifierLevel)
				{
					case Lanlavik.PV.Common.FooterNotifierLevel.CanExecute:
						e.CanExecute = true;
						break;

					case Lanlavik.PV.Common.FooterNotifierLevel.Execution:
						UnitAddedByFooter(e.AddedEntityId);
						break;
				}
			}
		}

		/// <summary>
		/// gère l'ajout d'une unite via le footer
		/// </summary>
		/// <param name="unitId"></param>
		private void UnitAddedByFooter(Guid unitId)
		{
			// With no current plot there is no field to write, so the added unit is dropped.
			if (CurrentItems.CurrentItem == null)
			{
				return;
			}

			// The current unit list is reloaded in full, with usage and kind filters set to None,
			// and the added id is then looked up in the refreshed cache; if it is not found, no
			// field is changed.
			LookupUnitDataProvider.Invalidate();
			Lanlavik.PV.Common.List.Unit.LookupUnitFilter unitFilter = new Common.List.Unit.LookupUnitFilter() { UnitUsageKinds = Common.List.Unit.UnitUsageKinds.None, UnitVisibility = Common.List.Unit.UnitVisibilityKind.Current, UnitKinds = Common.List.Unit.UnitKinds.None, LoadingLevel = LoadingLevel.Full };
			Lanlavik.Data.BusinessResult result;
			LookupUnitDataProvider.GetEntities(unitFilter, out result);
			CheckBusinessResult(result);

			if (LookupUnitDataProvider.GetEntity(unitId) == null)
			{
				return;
			}

			CurrentItems.CurrentItem.BeginEdit();
			CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();

			// The flags are tested in this order and only the first true one gets the unit; e.g.
			// with both _isYieldUnitLookupOpening and _isResidueYieldUnitLookupOpening true, only
			// YieldUnitId changes. If no flag is true, the edits are begun but no field is set.
			if (_isYieldUnitLookupOpening)
			{
				CurrentItems.CurrentItem.FertiPlotDescription.YieldUnitId = unitId;
			}
			else if (_isPreviousYieldUnitLookupOpening)
			{
				CurrentItems.CurrentItem.FertiPlotDescription.PreviousYieldUnitId = unitId;
			}
			else if (_isPenultimateYieldUnitLookupOpening)
			{
				CurrentItems.CurrentItem.FertiPlotDescription.PenultimateYieldUnitId = unitId;
			}
			else if (_isResidueYieldUnitLookupOpening)
			{
				CurrentItems.CurrentItem.FertiPlotDescription.ResidueYieldUnitId = unitId;
			}
		}
		#endregion

		#region FooterNotifierLevelIndex7

		/// <summary>
		/// FooterNotifier de l'ingréedient
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void InputFertiModule_Notified(object sender, Lanlavik.PV.Core.Supply.SupplyFooterNotifierEventArgs e)
		{
			if (e != null)
			{
				// Shared by the CanExecute and Repository cases, each of which looks the farm up
				// again.
				Lanlavik.PV.Common.Third.Farm.LookupFarm farm = null;
				switch (e.NotifierLevel)
				{
					case Lanlavik.PV.Common.FooterNotifierLevel.CanExecute:

						// FirstOrDefault gives Guid.Empty when no farm is filtered; a farm that is
						// not found leaves CurrentFarmGroupId null.
						farm = LookupFarmDataProvider.GetEntity(FertiPlotFilter.DefaultFilterSettings.FarmIds.FirstOrDefault());
						if (farm != null)
						{
							e.CurrentFarmGroupId = farm.FarmGroupId;
						}
						else
						{
							e.CurrentFarmGroupId = null;
						}

						// A user whose right on function "42" is Total may always add; any other
						// user may add only when a farm group was found. E.g. a user without Total
						// and with no farm filtered gets CanExecute false.
						if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("42") == null || Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("42").RightType != Lanlavik.Rights.RightType.Total)
						{
							if (e.CurrentFarmGroupId == null)
							{
								e.CanExecute = false;
							}
							else
							{
								e.CanExecute = true;
							}
						}
						else
						{
							e.CanExecute = true;
						}

						//Gestion des filtres
						e.SupplyCategories = SupplyCategories.WaterFertilizer;
						break;

					case Lanlavik.PV.Common.FooterNotifierLevel.Repository:
						//Gestion des filtres
						e.DefaultFilter = new DefaultFilterSettings();
						e.DefaultFilter.Copy(FertiPlotFilter.DefaultFilterSettings);
						farm = LookupFarmDataProvider.GetEntity(FertiPlotFilter.DefaultFilterSettings.FarmIds.FirstOrDefault());
						if (farm != null)
						{
							e.CurrentFarmGroupId = farm.FarmGroupId;
							// FarmGroupIds is set only when a farm is found; otherwise it is left
							// as it was.
							e.FarmGroupIds = new List<Guid> { farm.FarmGroupId };
						}
						else
						{
							e.CurrentFarmGroupId = null;
						}

						// The same right rule as in the CanExecute case, written as one
						// expression.
						e.CanExecute = (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("42") != null && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("42").RightType == Lanlavik.Rights.RightType.Total) || e.CurrentFarmGroupId != null;
						e.SupplyKinds = Common.SupplyKinds.WaterFertilizer;
						break;

					case Lanlavik.PV.Common.FooterNotifierLevel.Execution:

						// The new fertilizer id goes to the currently selected previous-input
						// fertilizer row. The reload below then asks for header data of the
						// fertilizer ids of every row, the new one included, so each row's
						// fertilizer can be shown.
						CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.BeginEdit();
						CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.FertilizerId = e.AddedEntityId;

						Common.Supply.LookupSupplyFilter supplyFilter = new Common.Supply.LookupSupplyFilter()
						{
							IdsToLoad = new HashSet<Guid>(CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.Select(item => item.FertilizerId)),
							LoadingLevel = LoadingLevel.Header,
							DataKinds = DataKinds.Normal,
							MustAddTextToWaterSupplies = false,
							SupplyCategories = SupplyCategories.WaterFertilizer
						};

						Lanlavik.Data.BusinessResult result;
						//On recharge les données
						LookupSupplyDataProvider.GetEntities(supplyFilter, out result);
						//Traite les erreurs en base et remonte les Warnings
						CheckBusinessResult(result);
						//Pour raffraichir l'affichage
						InputFerti.PreviousInputFertilizerView.FertilizerIdProperty.RaiseProperty(CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem);

						break;
				}
			}
		}
		#endregion

		#region FooterNotifierLevelIndex8
		/// <summary>
		/// FooterNotifier de la varieté
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void InputFertiModule_Notified(object sender, Lanlavik.PV.Core.List.Crop.VarietyFooterNotifierEventArgs e)
		{
			if (e != null)
			{
				switch (e.NotifierLevel)
				{
					case Lanlavik.PV.Common.FooterNotifierLevel.CanExecute:
						// Adding a variety needs creation right on function "92", as reported by
						// IsRightTypeCreation.
						e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "92");
						break;

					case Lanlavik.PV.Common.FooterNotifierLevel.Execution:

						// The variety cache is invalidated whatever the added id is, before the
						// description is put in edit mode.
						LookupVarietyDataProvider.Invalidate();

						CurrentItems.CurrentItem.BeginEdit();
						CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();

						if (!Lanlavik.GuidHelper.IsNullOrEmpty(e.AddedEntityId))
						{
							// A non-empty id is loaded at header level before it is assigned, so
							// the cache holds the new variety when the id is set.
							LookupVarietyDataProvider.GetEntities(new Common.List.Crop.LookupVarietyFilter() { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = LoadingLevel.Header, DataKinds = DataKinds.Normal });
							CurrentItems.CurrentItem.FertiPlotDescription.VarietyId = e.AddedEntityId;
						}
						else
						{
							// new Guid() is Guid.Empty, so an empty or missing id clears the
							// plot's variety.
							CurrentItems.CurrentItem.FertiPlotDescription.VarietyId = new Guid();
						}
						break;
				}
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Retourne la liste des ids a imprimer
		/// </summary>
		/// <returns></returns>
		public List<Guid> PrintingSelectedIds()
		{
			// With nothing selected, the PlotId of every item is returned. With a selection, the
			// PlotId of each selected item is returned.
			if (CurrentItems.SelectedItems.IsNullOrEmpty())
			{
				return new List<Guid>(CurrentItems.Select(item => item.FertiPlotDescription.PlotId));
			}
			else
			{
				return new List<Guid>(CurrentItems.SelectedItems.Select(item => item.FertiPlotDescription.PlotId));
			}
		}

		/// <summary>
		/// NewItems[0] is cast to SortDescription, so this handler expects changes to a sort
		/// description collection, and only the first item of an Add is recorded.
		/// </summary>
		private void InputFertiModule_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_currentSortDescriptions == null)
			{
				_currentSortDescriptions = new System.ComponentModel.SortDescriptionCollection();
			}
			// Changes are ignored while AddSort is running or while an item is being edited, so
			// AddSort's own edits never overwrite the saved sort.
			if (!_isSorting && !CurrentItems.IsEditing)
			{
				if (e.Action == NotifyCollectionChangedAction.Reset)
				{
					// Clearing the saved sort on Reset makes the next AddSort copy the view's
					// current sort instead of restoring the old one.
					_currentSortDescriptions.Clear();
				}

				if (e.Action == NotifyCollectionChangedAction.Add)
				{
					_currentSortDescriptions.Add((System.ComponentModel.SortDescription)e.NewItems[0]);
				}

				if (CurrentItems.SortDescriptions.Count > 0)
				{
					AddSort();
				}
			}
		}

		private void CurrentItemsProperty_GroupDescriptionsChanged(object sender, Windows.Data.PropertyDescription.NotifyCollectionChangedEventArgs<InputFerti.FertiPlotView> e)
		{
			InitializeVisualCommonData();
		}

		private void CurrentItemsProperty_SortDescriptionsChanged(object sender, Windows.Data.PropertyDescription.NotifyCollectionChangedEventArgs<InputFerti.FertiPlotView> e)
		{
			InitializeVisualCommonData();
		}

		public void AddSort()
		{
			// No sorting is touched while an item is being edited.
			if (CurrentItems.IsEditing)
				return;

			// While _isSorting is true, InputFertiModule_CollectionChanged ignores the edits made
			// below; DeferRefresh batches them into one refresh when the block ends.
			_isSorting = true;
			using (CurrentItems.DeferRefresh())
			{
				if (_currentSortDescriptions == null)
				{
					_currentSortDescriptions = new System.ComponentModel.SortDescriptionCollection();
				}
				// A saved sort, when present, replaces the view's sort; when none is saved, the
				// view's current sort becomes the saved one.
				if (_currentSortDescriptions.Count > 0)
				{
					//restore current sorting

					CurrentItems.SortDescriptions.Clear();
					foreach (var item in _currentSortDescriptions)
					{
						CurrentItems.SortDescriptions.Add(item);
					}
				}
				else
				{
					// Sited SortChanged 

					_currentSortDescriptions.Clear();
					foreach (var item in CurrentItems.SortDescriptions)
					{
						_currentSortDescriptions.Add(item);
					}
				}

				// Name ascending, and below plot kind image ascending, is appended only when that
				// column is not already sorted in either direction.
				if (!CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("FertiPlotDescription.Name", System.ComponentModel.ListSortDirection.Ascending))
					&& !CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("FertiPlotDescription.Name", System.ComponentModel.ListSortDirection.Descending)))
				{
					CurrentItems.SortDescriptions.Add(new System.ComponentModel.SortDescription("FertiPlotDescription.Name", System.ComponentModel.ListSortDirection.Ascending));
				}

				if (!CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("FertiPlotDescription.PVPlotKindImageId", System.ComponentModel.ListSortDirection.Ascending))
					&& !CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("FertiPlotDescription.PVPlotKindImageId", System.ComponentModel.ListSortDirection.Descending)))
				{
					CurrentItems.SortDescriptions.Add(new System.ComponentModel.SortDescription("FertiPlotDescription.PVPlotKindImageId", System.ComponentModel.ListSortDirection.Ascending));
				}

				// Name is present in one direction at this point, so IndexOf finds it and
				// MainPlotId goes right after it.
				var indexOfSortColumnIdPlot = 0;
				if (CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("FertiPlotDescription.Name", System.ComponentModel.ListSortDirection.Ascending)))
				{
					indexOfSortColumnIdPlot = CurrentItems.SortDescriptions.IndexOf(new System.ComponentModel.SortDescription("FertiPlotDescription.Name", System.ComponentModel.ListSortDirection.Ascending));
				}
				else
				{
					indexOfSortColumnIdPlot = CurrentItems.SortDescriptions.IndexOf(new System.ComponentModel.SortDescription("FertiPlotDescription.Name", System.ComponentModel.ListSortDirection.Descending));
				}

				// MainPlotId ascending is removed before it is inserted, so it appears once; e.g.
				// [Name asc, PVPlotKindImageId asc] becomes [Name asc, MainPlotId asc,
				// PVPlotKindImageId asc], the order InitializeVisualCommonData looks for.
				if (CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("FertiPlotDescription.MainPlotId", System.ComponentModel.ListSortDirection.Ascending)))
				{
					CurrentItems.SortDescriptions.Remove(new System.ComponentModel.SortDescription("FertiPlotDescription.MainPlotId", System.ComponentModel.ListSortDirection.Ascending));
				}
				CurrentItems.SortDescriptions.Insert(indexOfSortColumnIdPlot + 1, new System.ComponentModel.SortDescription("FertiPlotDescription.MainPlotId", System.ComponentModel.ListSortDirection.Ascending));

				// The diagnosis key, descending, is put first only when SortByDiagnosisColumn is
				// set and DisplayDiagnosisColumn is Read; in any other case it is removed.
				if (SortByDiagnosisColumn && DisplayDiagnosisColumn == Rights.RightType.Read)
				{
					if (!CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("DiagnosisIcon", System.ComponentModel.ListSortDirection.Descending)))
					{
						var indexToAdd = 0;
						CurrentItems.SortDescriptions.Insert(indexToAdd, new System.ComponentModel.SortDescription("DiagnosisIcon", System.ComponentModel.ListSortDirection.Descending));
					}
				}
				else
				{
					if (CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("DiagnosisIcon", System.ComponentModel.ListSortDirection.Descending)))
					{
						CurrentItems.SortDescriptions.Remove(new System.ComponentModel.SortDescription("DiagnosisIcon", System.ComponentModel.ListSortDirection.Descending));
					}
				}
			}
			// Cleared after the using block, so the refresh run when DeferRefresh is disposed
			// still sees _isSorting true.
			_isSorting = false;
		}

		/// <summary>
		/// Lancer par le module principal pour réinitialiser l'affichage et mettre à jour les champs visuel suivant le tri et le regroupement
		/// </summary>
		public void InitializeVisualCommonData()
		{
			// When the list is grouped, every row shows its common fields.
			if (!CurrentItems.GroupDescriptions.IsNullOrEmpty())
			{
				foreach (var currentFertiPlotView in CurrentItems)
				{
					currentFertiPlotView.IsCommonFieldsVisible = 1;
				}
			}
			else
			{
				// Rows are compacted only when the first three keys are Name in either direction,
				// then MainPlotId ascending, then PVPlotKindImageId or PVPlotKind ascending; any
				// other sort shows every row in full.
				if (this.CurrentItems.SortDescriptions.Count >= 3
					&& (this.CurrentItems.SortDescriptions[0] == new System.ComponentModel.SortDescription("FertiPlotDescription.Name", System.ComponentModel.ListSortDirection.Ascending) || this.CurrentItems.SortDescriptions[0] == new System.ComponentModel.SortDescription("FertiPlotDescription.Name", System.ComponentModel.ListSortDirection.Descending))
					&& this.CurrentItems.SortDescriptions[1] == new System.ComponentModel.SortDescription("FertiPlotDescription.MainPlotId", System.ComponentModel.ListSortDirection.Ascending)
					&& (this.CurrentItems.SortDescriptions[2] == new System.ComponentModel.SortDescription("FertiPlotDescription.PVPlotKindImageId", System.ComponentModel.ListSortDirection.Ascending) || this.CurrentItems.SortDescriptions[2] == new System.ComponentModel.SortDescription("FertiPlotDescription.PVPlotKind", System.ComponentModel.ListSortDirection.Ascending)))
				{
					InputFerti.FertiPlotView current = null;
					InputFerti.FertiPlotView previous = null;
					// Rows are walked in view order over the filtered count. The first row and
					// each EnterPlot row show their fields. A row hides them when it shares its
					// MainPlotId with the previous row and that row is EnterPlot or itself hidden.
					// E.g. A (EnterPlot), B and C with A's main plot, then D with another main
					// plot give 1, 0, 0, 1.
					for (int i = 0; i < this.CurrentItems.FilteredCount; i++)
					{
						if (current != null)
						{
							previous = current;
						}
						current = this.CurrentItems.GetItemView(i);
						if (current.FertiPlotDescription.PVPlotKind == PVPlotKinds.EnterPlot || i == 0)
						{
							current.IsCommonFieldsVisible = 1;
						}
						else if (previous != null && current.FertiPlotDescription.MainPlotId == previous.FertiPlotDescription.MainPlotId
							&& (previous.FertiPlotDescription.PVPlotKind == PVPlotKinds.EnterPlot || previous.IsCommonFieldsVisible == 0))
						{
							//On sauvegarde pour le coup suivant
							current.IsCommonFieldsVisible = 0;
						}
						else
						{
							current.IsCommonFieldsVisible = 1;
						}
					}
				}
				else
				{
					foreach (var currentItem in this.CurrentItems)
					{
						currentItem.IsCommonFieldsVisible = 1;
					}
				}
			}
		}

		public override bool HasBusinessFilterApplied
		{
			get
			{
				// The getter does not read the value given to the setter. It reports a filter when
				// FertiPlotFilter is not empty or the secondary sheet has one applied.
				return !FertiPlotFilter.IsEmpty() || HasSecondarySheetBusinessFilterApplied;
			}
			set
			{
				base.HasBusinessFilterApplied = value;
			}
		}

		public bool IsFilterLoaded { get; set; }

		private void InitializeFertiPlotBusinessFilter()
		{
			// The filter is loaded only once; later calls do nothing until IsFilterLoaded is set
			// back to false.
			if (!IsFilterLoaded)
			{
				BusinessFilterModule.LoadFilter();
				IsFilterLoaded = true;
			}
		}
	}
}
