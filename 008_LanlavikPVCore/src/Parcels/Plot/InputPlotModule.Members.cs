using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// The members of the plot screen's module that its other parts and its form use and declare nowhere: the symbol
	/// of the plot unit, the process starter of the links, how the screen was opened, the delete request message, the
	/// bold font of the selected plots in the list of associable plots, and the grouped entry command; the checks and
	/// merges of the plots' merge that the merge calls (surface units, manure deposit, traceability, PAC sections), the
	/// plots of the PAC crop substitution and the RSH update.
	/// </summary>
	public partial class InputPlotModule
	{
		/// <summary>
		/// The id the intermediate plot made during a cut or a merge is given, which tells it from the new plots when the
		/// merge is saved (a fixed id, chosen).
		/// </summary>
		private static readonly Guid CUT_MERGE_INTERMEDIAIRE_ID = new Guid("6F0C2B1E-8A43-4D4B-9E57-3C1D2A9B0E71");

		/// <summary>
		/// True when the changes of the plots may be saved (the screen is not read only).
		/// </summary>
		private bool IsRecordable => !IsReadOnly;

		/// <summary>
		/// Symbol of the plot surface unit (the headers of the grid show it).
		/// </summary>
		public string PlotUnitSymbol => PlotUnit?.Symbol;

		/// <summary>
		/// Starts the processes the screen opens (the links of the diagnoses' results).
		/// </summary>
		public IProcessHelper ProcessHelper { get; set; } = new ProcessHelper();

		/// <summary>
		/// True when the screen was opened from the PAC ribbon (on its PAC tab).
		/// </summary>
		public bool IsLaunchedFromRibbonPAC { get; set; }

		/// <summary>
		/// True while the plots are reloaded from the islet screen (no Spotifarm sender is made then).
		/// </summary>
		public bool IsReloadingFromIslet { get; set; }

		/// <summary>
		/// The grouped entry command of the selected plots (its parameter is the <see cref="GroupedPlotInfoLevel"/>).
		/// </summary>
		public ViewCommand InputGroupedPlotCommand => GetValue<ViewCommand>(InputGroupedPlotCommandProperty);

		/// <summary>
		/// The message asking to confirm the deletion of the plots, given by the plots' delete manager.
		/// </summary>
		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<PlotView> e)
		{
			e.Message = new PlotDeleteManager(this).GetDeleteRequestMessage(false);
		}

		/// <summary>
		/// The selected plots are shown in bold in the list of associable plots, the others in normal weight.
		/// </summary>
		private void SetAssociableFontWeight()
		{
			foreach (PlotView item in CurrentItems)
			{
				item.AssociableFontWeight = CurrentItems.SelectedItems.Contains(item) ? FontWeights.Bold : FontWeights.Normal;
			}
		}

		/// <summary>
		/// Saves the screen, opens the grouped entry of the selected plots at the level given, and once it is validated
		/// reloads the plots, keeping the selection and showing the plots it added.
		/// </summary>
		private static void InputGroupedPlotCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			if (!e.EntityView.Save(false))
				return;

			GroupedPlotFilter groupedPlotFilter = ComputeGroupedPlotFilter(e);
			InputGroupedPlotForm inputGroupedPlotForm = new InputGroupedPlotForm(groupedPlotFilter);
			inputGroupedPlotForm.Title = CalculateInputGroupedPlotTitle(groupedPlotFilter.InfoLevel, e.EntityView.CurrentItems.SelectedItems, e.EntityView.PlotUnitSymbol);
			if (inputGroupedPlotForm.ShowDialog(DialogHostButton.OKCancel) == DialogResult.OK)
			{
				e.EntityView.ReloadPlots(new HashSet<Guid>(groupedPlotFilter.SelectedIds), new HashSet<Guid>(inputGroupedPlotForm.GetAddedPlotsIds()));
			}
		}

		/// <summary>
		/// Plots of several surface units cannot be merged once one of them has actions (their doses are given per unit of
		/// surface): the error is shown and false returned. True when the merge may go on.
		/// </summary>
		private bool DisplayErrorIfPlotsWithDiffSurfaceUnitsHasActions(List<PlotView> plotViews, IInputPlotService inputPlotService, IDialogBoxService dialogBoxService)
		{
			if (plotViews.Select(item => item.PlotSurfaces.SurfaceUnitId).Distinct().Count() <= 1)
			{
				return true;
			}

			bool hasActions = plotViews.Any(item => item.Actions?.Count > 0);
			if (!hasActions)
			{
				var hasActionResult = inputPlotService.HasActions(plotViews.Select(item => item.Id).ToList());
				if (!CheckBusinessResult(hasActionResult))
				{
					return false;
				}
				hasActions = hasActionResult.Value != null && hasActionResult.Value.Any(item => item.Value);
			}

			if (hasActions)
			{
				dialogBoxService.Error(ApplicationResources.Instance.GetString("Core.Action.Message.SameSurfaceUnitsRequired"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// The manure deposit of the merged plot keeps each value the merged plots share, and is emptied of the others.
		/// </summary>
		private static void MergeManureDeposit(PlotView mergePlot, IEnumerable<PlotView> plotViews)
		{
			if (mergePlot.ManureDeposit == null || plotViews.Any(item => item.ManureDeposit == null))
			{
				return;
			}

			ManureDepositView first = plotViews.First().ManureDeposit;
			if (!mergePlot.ManureDeposit.IsEditing)
			{
				mergePlot.ManureDeposit.BeginEdit();
			}
			mergePlot.ManureDeposit.DepositDate = plotViews.All(item => item.ManureDeposit.DepositDate == first.DepositDate) ? first.DepositDate : null;
			mergePlot.ManureDeposit.RemovalDate = plotViews.All(item => item.ManureDeposit.RemovalDate == first.RemovalDate) ? first.RemovalDate : null;
			mergePlot.ManureDeposit.Effluent = plotViews.All(item => item.ManureDeposit.Effluent == first.Effluent) ? first.Effluent : null;
		}

		/// <summary>
		/// The merged plot's traceability is to be validated again, as a cut plot's is.
		/// </summary>
		private static void UpdateMergeTracabilityValidation(PlotView mergePlot)
		{
			ResetTracabilityValidation(mergePlot);
		}

		/// <summary>
		/// Loads the cadastral plots of these ids into the lookup of the cadastral plots (with their dependants).
		/// </summary>
		private void LoadLookupCadastralPlot(IEnumerable<Guid> cadastralPlotIds)
		{
			var filter = new LookupCadastralPlotFilter
			{
				LoadingLevel = LoadingLevel.WithDependants,
				IdsToLoad = new HashSet<Guid>(cadastralPlotIds)
			};
			this.CheckBusinessResult(this.LookupCadastralPlotDataProvider.GetEntities(filter));
		}

		/// <summary>
		/// The organic farming section of the merged PAC: each value is kept when all plots share it, reset otherwise.
		/// </summary>
		private static void UpdateMergedOrganicPlotPACView(PlotView mergePlot, IEnumerable<PlotView> plotViews, PlotView firstPlotView)
		{
			PlotPACView first = firstPlotView.PlotPAC;
			mergePlot.PlotPAC.OrganicFarmingInvolve = plotViews.All(item => item.PlotPAC.OrganicFarmingInvolve == first.OrganicFarmingInvolve) ? first.OrganicFarmingInvolve : OrganicFarmingInvolve.None;
			mergePlot.PlotPAC.IsOrganicFarmingManaged = plotViews.All(item => item.PlotPAC.IsOrganicFarmingManaged == first.IsOrganicFarmingManaged) ? first.IsOrganicFarmingManaged : null;
			mergePlot.PlotPAC.IsOrganicMarketManaged = plotViews.All(item => item.PlotPAC.IsOrganicMarketManaged == first.IsOrganicMarketManaged) ? first.IsOrganicMarketManaged : null;
		}

		/// <summary>
		/// The agri-environmental measures (MAEC) section of the merged PAC: each value is kept when all plots share it,
		/// reset otherwise.
		/// </summary>
		private static void UpdateMergedMAECPlotPACView(PlotView mergePlot, IEnumerable<PlotView> plotViews, PlotView firstPlotView)
		{
			PlotPACView first = firstPlotView.PlotPAC;
			mergePlot.PlotPAC.MAEC1 = plotViews.All(item => item.PlotPAC.MAEC1 == first.MAEC1) ? first.MAEC1 : null;
			mergePlot.PlotPAC.MAEC2 = plotViews.All(item => item.PlotPAC.MAEC2 == first.MAEC2) ? first.MAEC2 : null;
			mergePlot.PlotPAC.MAEC3 = plotViews.All(item => item.PlotPAC.MAEC3 == first.MAEC3) ? first.MAEC3 : null;
			mergePlot.PlotPAC.MAECTarget1 = plotViews.All(item => item.PlotPAC.MAECTarget1 == first.MAECTarget1) ? first.MAECTarget1 : null;
			mergePlot.PlotPAC.MAECTarget2 = plotViews.All(item => item.PlotPAC.MAECTarget2 == first.MAECTarget2) ? first.MAECTarget2 : null;
			mergePlot.PlotPAC.MAECTarget3 = plotViews.All(item => item.PlotPAC.MAECTarget3 == first.MAECTarget3) ? first.MAECTarget3 : null;
			mergePlot.PlotPAC.PRVCommitment = plotViews.All(item => item.PlotPAC.PRVCommitment == first.PRVCommitment) ? first.PRVCommitment : null;
			mergePlot.PlotPAC.IsGrassSystemMeasureTargetArea = plotViews.All(item => item.PlotPAC.IsGrassSystemMeasureTargetArea == first.IsGrassSystemMeasureTargetArea) ? first.IsGrassSystemMeasureTargetArea : null;
		}

		/// <summary>
		/// The ecological focus areas (SIE) and agro-ecological infrastructures (IAE) section of the merged PAC: each value
		/// is kept when all plots share it, reset otherwise.
		/// </summary>
		private static void UpdateMergedSIEIAEPlotPACView(PlotView mergePlot, IEnumerable<PlotView> plotViews, PlotView firstPlotView)
		{
			PlotPACView first = firstPlotView.PlotPAC;
			mergePlot.PlotPAC.IAEKindId = plotViews.All(item => item.PlotPAC.IAEKindId == first.IAEKindId) ? first.IAEKindId : null;
			mergePlot.PlotPAC.SecondaryPACCropId = plotViews.All(item => item.PlotPAC.SecondaryPACCropId == first.SecondaryPACCropId) ? first.SecondaryPACCropId : null;
		}

		/// <summary>
		/// The section of the 2023 PAC reform of the merged PAC: each value is kept when all plots share it, reset otherwise.
		/// </summary>
		private static void UpdateMergeUpgrade2023PACView(PlotView mergePlot, IEnumerable<PlotView> plotViews, PlotView firstPlotView)
		{
			PlotPACView first = firstPlotView.PlotPAC;
			mergePlot.PlotPAC.HempCultivationDestinationId = plotViews.All(item => item.PlotPAC.HempCultivationDestinationId == first.HempCultivationDestinationId) ? first.HempCultivationDestinationId : null;
			mergePlot.PlotPAC.InterplantingCoverId = plotViews.All(item => item.PlotPAC.InterplantingCoverId == first.InterplantingCoverId) ? first.InterplantingCoverId : null;
			mergePlot.PlotPAC.OrchardPlantingDateId = plotViews.All(item => item.PlotPAC.OrchardPlantingDateId == first.OrchardPlantingDateId) ? first.OrchardPlantingDateId : null;
			mergePlot.PlotPAC.IsAnnualCropsManaged = plotViews.All(item => item.PlotPAC.IsAnnualCropsManaged == first.IsAnnualCropsManaged) ? first.IsAnnualCropsManaged : null;
			mergePlot.PlotPAC.IsCertifiedSeed = plotViews.All(item => item.PlotPAC.IsCertifiedSeed == first.IsCertifiedSeed) ? first.IsCertifiedSeed : null;
			mergePlot.PlotPAC.IsFarmerSeed = plotViews.All(item => item.PlotPAC.IsFarmerSeed == first.IsFarmerSeed) ? first.IsFarmerSeed : null;
			mergePlot.PlotPAC.IsCropForDehydratation = plotViews.All(item => item.PlotPAC.IsCropForDehydratation == first.IsCropForDehydratation) ? first.IsCropForDehydratation : null;
			mergePlot.PlotPAC.IsUkraineExemption = plotViews.All(item => item.PlotPAC.IsUkraineExemption == first.IsUkraineExemption) ? first.IsUkraineExemption : null;
			mergePlot.PlotPAC.IsUnderCoverAllYearCultivated = plotViews.All(item => item.PlotPAC.IsUnderCoverAllYearCultivated == first.IsUnderCoverAllYearCultivated) ? first.IsUnderCoverAllYearCultivated : null;
			mergePlot.PlotPAC.IsUnderCoverPartYearCultivated = plotViews.All(item => item.PlotPAC.IsUnderCoverPartYearCultivated == first.IsUnderCoverPartYearCultivated) ? first.IsUnderCoverPartYearCultivated : null;
			mergePlot.PlotPAC.IsUnderForestCover = plotViews.All(item => item.PlotPAC.IsUnderForestCover == first.IsUnderForestCover) ? first.IsUnderForestCover : null;
			mergePlot.PlotPAC.MandatoryReimplantation = plotViews.All(item => item.PlotPAC.MandatoryReimplantation == first.MandatoryReimplantation) ? first.MandatoryReimplantation : null;
		}

		/// <summary>
		/// The selected plots whose crop the PAC crop substitution may replace: the main plots (traces left out) that have
		/// a PAC crop.
		/// </summary>
		private IEnumerable<PlotView> PACCropSubstitutionPlotViews()
		{
			if (CurrentItems?.SelectedItems == null)
			{
				return Enumerable.Empty<PlotView>();
			}
			return CurrentItems.SelectedItems.Where(item => !item.IsTrace && item.PlotCrop?.PVPlotKind == PVPlotKinds.Main && item.PlotPAC?.PACCropId != null).ToList();
		}

		/// <summary>
		/// Updates the RSH (the corrected remains and their analysis date) of the selected plots: opens their grouped entry
		/// at the level that holds them (the dosage report's), which reloads the plots once it is validated.
		/// </summary>
		public void ComputeUpdateRSH()
		{
			InputGroupedPlotCommand.Execute(GroupedPlotInfoLevel.DosageFertilizationReport);
		}
	}
}
