/*
 * Recomputes fertilizing advice for the selected plots of the input form, and also handles several
 * smaller form commands. The reinitialize handler first asks the user to confirm. It then deletes
 * predicted actions for the selected plot supports and sends the plots in blocks to the ferti
 * service at constant level. Plots linked to them, found by GetOtherFertiPlotsToCalc, follow at
 * company level. The results are written back into the module's items, notifications for the
 * current item's formula and method codes are raised, and the lists, map and legend are refreshed.
 * The other handlers clear a compute flag before saving, show information messages, or expose view
 * commands.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Fertilizing
{
	public partial class InputFertiModule : Lanlavik.PV.Core.UIEntityForm.PVModule<Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView>, Lanlavik.PV.Core.Parcels.Plot.IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
	{
		/// <summary>
		/// Runs the whole reinitialization for the module in e.EntityView. Nothing happens unless
		/// FertilizingRule returns a non-empty confirmation message and the user answers OK.
		/// </summary>
		private static void ReinitializeCurrentAdviceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
		{
			InputFertiModule module = e.EntityView;
			// Read-only rows are left out. The entities are sorted by MainPlotId and then by
			// PVPlotKind, so plots sharing a main plot sit next to each other before the list is
			// cut into blocks.
			FertiPlotCollection fertiPlotsSelected = new FertiPlotCollection(from item in (IEnumerable<FertiPlotView>)module.CurrentItems.SelectedItems
				where !((OwnedEditableObjectBase)item).IsReadOnly
				select ((EditableAdapterBase<FertiPlot>)item).Entity into item
				orderby item.FertiPlotDescription.MainPlotId, item.FertiPlotDescription.PVPlotKind
				select item);
			string message = FertilizingRule.GetReinitializeCurrentAdviceMessage(fertiPlotsSelected);
			// An empty message means there is nothing to reinitialize, so no dialog is shown at
			// all.
			if (string.IsNullOrEmpty(message) || DialogBox.Confirm(message) != MessageBoxResult.OK)
			{
				return;
			}
			BusinessResult result;
			try
			{
				// The wait cursor started here is stopped in the finally block, so every return
				// below still clears it, including the early one after a failed deletion.
				Hourglass.StartWait();
				// The diagnosis column is cleared only when the current diagnosis is not Nf.
				if (module.CurrentDiagnosis != DiagnosisKind.Nf)
				{
					module.ClearDiagnosisColumn();
				}
				// These plot support ids are the keys for the deletion and, below, are used to
				// tell selected rows from the others.
				List<Guid> selectedGuids = (from item in fertiPlotsSelected
					select item.FertiPlotDescription.PlotSupportId).ToList();
				// Removes predicted actions of kind ActionBeforeDate for these supports. The out
				// result becomes the BusinessResult that every later step merges into.
				module.InstanceOf<IInputActionService>().DeleteActionSupports(selectedGuids, null, DeleteKinds.ActionBeforeDate, ActionStatuses.Predicted, out result);
				// If the deletion reports violations, the command stops before any calculation and
				// leaves the item views untouched.
				if (result.HasViolations())
				{
					return;
				}
				// Every row in the module is touched. A row whose PlotSupportId is in
				// selectedGuids gets a new empty ActionCollection, and every other row gets null,
				// both written without opening an edit.
				foreach (FertiPlotView fertiPlotView in module.CurrentItems)
				{
					if (selectedGuids.Contains(fertiPlotView.FertiPlotDescription.PlotSupportId))
					{
						fertiPlotView.SetValueWithoutEdit(FertiPlotView.ActionsProperty, new ActionCollection());
					}
					else
					{
						fertiPlotView.SetValueWithoutEdit(FertiPlotView.ActionsProperty, null);
					}
				}
				// All entities of the module, the selected ones included, form the pool searched
				// for linked plots. The query is deferred, so CurrentItems is enumerated again on
				// each call to GetOtherFertiPlotsToCalc.
				IEnumerable<FertiPlot> otherFertiPlots = from fp in module.CurrentItems
					select fp.Entity;
				FertiPlotCollection fertiPlotToCalculated = new FertiPlotCollection();
				foreach (FertiPlot fertiPlot in fertiPlotsSelected)
				{
					fertiPlotToCalculated.AddRange(GetOtherFertiPlotsToCalc(fertiPlot, fertiPlotsSelected, otherFertiPlots));
				}
				// The selected plots are grouped into blocks according to the PlotCountByBlock
				// setting. Each block is then calculated and saved by one service call at constant
				// level.
				List<FertiPlotCollection> fertiPlotByBlock = new CommonRule().GetListOfEntitiesByBlock<FertiPlot, FertiPlotCollection>(fertiPlotsSelected, module.FertiFormSettings.PlotCountByBlock);
				FertiPlotCollection fertiPlotsSuccessfullyCalculated = new FertiPlotCollection();
				BusinessResult backResult = default;
				foreach (FertiPlotCollection fertiPlotBlock in fertiPlotByBlock)
				{
					// backResult is given back by the service for each block and merged into the
					// result; success of a block is judged on its own result, so a failing block
					// does not keep later blocks out of the successful list.
					FertiPlotCollection updatedFertiColl = module.InstanceOf<IFertiService>().CalcAndSave(fertiPlotBlock, ServiceLevel.Constant, out backResult);
					result.Merge(backResult);
					// Only blocks that succeeded on their own result and returned plots feed
					// fertiPlotsSuccessfullyCalculated. That list drives the lookups and the view
					// updates further down.
					if (backResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(updatedFertiColl))
					{
						fertiPlotsSuccessfullyCalculated.AddRange(updatedFertiColl);
					}
				}
				BusinessResult otherBackResult = default;
				// Linked plots are calculated only when some were found, also in blocks but at
				// company level. Unlike the selected plots, each block is written into the module
				// at once, whatever its result.
				if (!EnumerableHelper.IsNullOrEmpty(fertiPlotToCalculated))
				{
					foreach (FertiPlotCollection otherFertiPlotBlock in new CommonRule().GetListOfEntitiesByBlock<FertiPlot, FertiPlotCollection>(fertiPlotToCalculated, module.FertiFormSettings.PlotCountByBlock))
					{
						FertiPlotCollection updatedFertiPlots = module.InstanceOf<IFertiService>().CalcAndSave(otherFertiPlotBlock, ServiceLevel.Company, out otherBackResult);
						result.Merge(otherBackResult);
						module.UpdateFertiPlots(updatedFertiPlots, ServiceLevel.Company);
					}
				}
				// Lookups are prepared for the successfully calculated plots before those plots
				// are pushed into the views, and any problems are merged into result.
				result.Merge(module.InitializeFertiLookups(fertiPlotsSuccessfullyCalculated));
				// Inside the FertiComputeReentrancy scope, the views take the constant-level data,
				// the current item's action-compute flag is cleared, and the notifications for its
				// formula and method codes are raised.
				using (new FertiComputeReentrancy())
				{
					module.UpdateFertiPlots(fertiPlotsSuccessfullyCalculated, ServiceLevel.Constant);
					module.CurrentItems.CurrentItem.FertiPlotDescription.IsActionComputeNeeded = false;
					RaiseMainFormulaCodes(e.EntityView);
					RaiseMethodCodes(e.EntityView);
				}
				// For any configuration type other than Custom, the current item's general compute
				// flag is cleared as well.
				if (module.GetCurrentConfigurationType() != ConfigurationType.Custom)
				{
					module.CurrentItems.CurrentItem.FertiPlotDescription.IsComputeNeeded = false;
				}
				// If the current item is among the successfully calculated plots, it is updated
				// once more at company level, alone in a one-item collection.
				FertiPlot foundFertiPlot = fertiPlotsSuccessfullyCalculated.Find((FertiPlot item) => item.Id == module.CurrentItems.CurrentItem.Id);
				if (foundFertiPlot != null)
				{
					InputFertiModule entityView = e.EntityView;
					FertiPlotCollection fertiPlots = new FertiPlotCollection();
					fertiPlots.Add(foundFertiPlot);
					entityView.UpdateFertiPlots(fertiPlots, ServiceLevel.Company);
				}
				// Rebuilds the current ferti list, passing in the result accumulated so far.
				module.Initialize_CurrentFertiList(FertiListKinds.CurFerti, null, true, result);
				// Effluent stock data is loaded, and its result merged, only when the right with
				// code "120" is not of type none.
				if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "120"))
				{
					result.Merge(module.LoadEffluentStockData());
				}
				// Editing is ended before CheckBusinessResult reports the merged result. After
				// that the map and legend are refreshed and DataUsedInCurrentMethod is raised.
				module.EndEdit();
				module.CheckBusinessResult(result);
				e.EntityView.RefreshMapAfterSave();
				e.EntityView.RefreshLegend();
				module.RaisePropertyChanged("DataUsedInCurrentMethod");
			}
			finally
			{
				Hourglass.StopWait();
			}
		}

		/// <summary>
		/// Finds the plots that must be recalculated along with one selected plot, searching
		/// fertiPlotsInModule. A main plot yields every plot linked to its MainPlotId, and any
		/// other kind yields its main plot if one is found.
		/// </summary>
		private static FertiPlotCollection GetOtherFertiPlotsToCalc(FertiPlot fertiPlot, FertiPlotCollection fertiPlotsToCalculated, IEnumerable<FertiPlot> fertiPlotsInModule)
		{
			FertiPlotCollection otherFertiPlots = new FertiPlotCollection();
			if (fertiPlot.FertiPlotDescription.PVPlotKind == PVPlotKinds.Main)
			{
				otherFertiPlots.AddRange(FertilizingRule.GetAllFertiPlotsLinkedInGBretDerobee(fertiPlot.FertiPlotDescription.MainPlotId, fertiPlotsInModule));
				return otherFertiPlots;
			}
			// A non-main plot returns nothing when every plot in the selection has an Id equal to
			// this plot's MainPlotId.
			if (fertiPlotsToCalculated.TrueForAll((FertiPlot fp) => fp.Id == fertiPlot.FertiPlotDescription.MainPlotId))
			{
				return otherFertiPlots;
			}
			// The search uses the plot's kind and its MainPlotId. A null result leaves the
			// returned collection empty.
			FertiPlot mainFertiPlot = FertilizingRule.GetMainFertiPlotInGBretGCOrPOrK(fertiPlot.FertiPlotDescription.PVPlotKind, fertiPlot.FertiPlotDescription.MainPlotId, fertiPlotsInModule);
			if (mainFertiPlot != null)
			{
				otherFertiPlots.Add(mainFertiPlot);
			}
			return otherFertiPlots;
		}

		/// <summary>
		/// Raises the MainFormulaCode change notification on the six nutrient results of the
		/// current item's description: N, P, K, MG, S and CaO. CurrentItem is read without a null
		/// check, so a current item must exist.
		/// </summary>
		private static void RaiseMainFormulaCodes(InputFertiModule module)
		{
			FertiPlotDescriptionView fertiPlotDescription = module.CurrentItems.CurrentItem.FertiPlotDescription;
			FertiPlotResultView<FertiPlotNResult>.MainFormulaCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotNResult);
			FertiPlotResultView<FertiPlotPResult>.MainFormulaCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotPResult);
			FertiPlotResultView<FertiPlotKResult>.MainFormulaCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotKResult);
			FertiPlotResultView<FertiPlotMGResult>.MainFormulaCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotMGResult);
			FertiPlotResultView<FertiPlotSResult>.MainFormulaCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotSResult);
			FertiPlotResultView<FertiPlotCaOResult>.MainFormulaCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotCaOResult);
		}

		/// <summary>
		/// Raises the MethodCode notification on the same six results as RaiseMainFormulaCodes, and
		/// also needs a current item.
		/// </summary>
		private static void RaiseMethodCodes(InputFertiModule module)
		{
			FertiPlotDescriptionView fertiPlotDescription = module.CurrentItems.CurrentItem.FertiPlotDescription;
			FertiPlotResultView<FertiPlotNResult>.MethodCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotNResult);
			FertiPlotResultView<FertiPlotPResult>.MethodCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotPResult);
			FertiPlotResultView<FertiPlotKResult>.MethodCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotKResult);
			FertiPlotResultView<FertiPlotMGResult>.MethodCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotMGResult);
			FertiPlotResultView<FertiPlotSResult>.MethodCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotSResult);
			FertiPlotResultView<FertiPlotCaOResult>.MethodCodeProperty.RaiseProperty(fertiPlotDescription.FertiPlotCaOResult);
		}

		/// <summary>
		/// Gets the <see cref="P:InputFertiModule.CalculateCurrentAdviceCommand" /> dependency property.
		/// </summary>
		public ViewCommand CalculateCurrentAdviceCommand => GetValue(CalculateCurrentAdviceCommandProperty);

		/// <summary>
		/// Runs the manager's default save for the module in either case.
		/// </summary>
		private static void CalculateCurrentAdviceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
		{
			InputFertiModule module = e.EntityView;
			// When an action computation is pending, the current item and its description are both
			// put into edit before the flag is cleared, so the change is made while they are being
			// edited.
			if (module.IsActionComputeNeeded())
			{
				((OwnedEditableObjectBase)module.CurrentItems.CurrentItem).BeginEdit();
				((OwnedEditableObjectBase)module.CurrentItems.CurrentItem.FertiPlotDescription).BeginEdit();
				module.CurrentItems.CurrentItem.FertiPlotDescription.IsActionComputeNeeded = false;
			}
			module.Manager.SaveExecutedDefault(e.EntityView);
		}

		/// <summary>
		/// Gets the dependency property <see cref="P:InputFertiModule.GetNBalanceStartDevelopmentInfoCommand" />.
		/// </summary>
		public ViewCommand GetNBalanceStartDevelopmentInfoCommand => GetValue(GetNBalanceStartDevelopmentInfoCommandProperty);

		/// <summary>
		/// Shows a fixed localized text about the start of development for the N balance, with an
		/// OK button only.
		/// </summary>
		private static void GetNBalanceStartDevelopmentInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
		{
			DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.NBalanceStartDevelopmentInfo"), MessageBoxButton.OK);
		}

		/// <summary>
		/// Gets the dependency property <see cref="P:InputFertiModule.GetMarchCropStateInfoCommand" />.
		/// </summary>
		public ViewCommand GetMarchCropStateInfoCommand => GetValue(GetMarchCropStateInfoCommandProperty);

		/// <summary>
		/// Builds the March crop state information for the current item from up to four lookup
		/// entries and its wheat-on-wheat flag, then shows it with an OK button.
		/// </summary>
		private static void GetMarchCropStateInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
		{
			InputFertiModule module = e.EntityView;
			FertiPlotDescriptionView fertiPlotDescription = module.CurrentItems.CurrentItem.FertiPlotDescription;
			// Each of these three ids is looked up only when it is not Guid.Empty. An empty id
			// leaves its entry null, and the message is built with that null.
			LookupFertiListData healthStatus = null;
			if (fertiPlotDescription.HealthStatusId != Guid.Empty)
			{
				healthStatus = module.LookupFertiListDataDataProvider.GetEntity(fertiPlotDescription.HealthStatusId);
			}
			LookupFertiListData soilStructure = null;
			if (fertiPlotDescription.SoilStructureId != Guid.Empty)
			{
				soilStructure = module.LookupFertiListDataDataProvider.GetEntity(fertiPlotDescription.SoilStructureId);
			}
			LookupFertiListData waterlogging = null;
			if (fertiPlotDescription.WaterloggingId != Guid.Empty)
			{
				waterlogging = module.LookupFertiListDataDataProvider.GetEntity(fertiPlotDescription.WaterloggingId);
			}
			LookupFertiListData marchCropState = null;
			// MarchCropStateId is nullable, so GuidHelper checks it for both null and empty before
			// .Value is read.
			if (!GuidHelper.IsNullOrEmpty(fertiPlotDescription.MarchCropStateId))
			{
				marchCropState = module.LookupFertiListDataDataProvider.GetEntity(fertiPlotDescription.MarchCropStateId.Value);
			}
			DialogBox.ShowMessage(FertilizingRule.GetMarchCropStateInfoMessage(fertiPlotDescription.IsWheatOnWheat, healthStatus, soilStructure, waterlogging, marchCropState), MessageBoxButton.OK);
		}

		/// <summary>
		/// Gets the dependency property <see cref="P:InputFertiModule.AddActionCommand" />.
		/// </summary>
		[DependOn("CurrentItems.IsEmpty")]
		[DependOn("CurrentItems.CurrentItem.IsAdding")]
		public ViewCommand AddActionCommand
		{
			// Returns the command stored under AddActionCommandProperty. The DependOn attributes
			// name CurrentItems.IsEmpty and CurrentItems.CurrentItem.IsAdding as the values it
			// depends on.
			get { return GetValue(AddActionCommandProperty); }
		}
	}
}
