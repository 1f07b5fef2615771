/*
 * Attaches initialization handlers to lookup fields of the fertilizing plot screen, so each lookup
 * can be set up when its Initialize event is raised. One method walks through several lookup
 * modules, indexes each module's LookupEvents by a view property, and adds a handler to that
 * entry's Initialize event. Many list-style fields share one handler, while crop, pasture-group,
 * city, soil, islet, variety, supply and OAD fields get handlers tied to the field. The properties
 * come from the plot description view, the meadow farming mode view, the previous fertilizer input
 * view and the OAD description view.
 */
using System.Linq.Expressions;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Progiciel.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing
{
	public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
	{
		/// <summary>
		/// Every line subscribes with +=, so calling this method a second time would add each
		/// handler again, and it would then run once per subscription whenever that Initialize
		/// event is raised. Nothing here removes a handler.
		/// </summary>
		private void InitLookups()
		{
			// This entry and the many after it in the same module all point at the single
			// Initialize_LookupFertiListData handler. That handler is not tied to one field, so
			// whatever it sets up per field has to come from what the event hands it. To give a
			// new list-style field the same setup, add one more line of this form with that
			// field's property as the key.
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.ResiduesBurrying10YearsFreqIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.WinterPluviometryIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.UndersownCropGrowthLevelIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.NumberOfTillersIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.LinNBalanceStartDevelopmentIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.UndersownCrop10YearsFreqIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.PrevMeadowFarmingModeIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETPrevMeadowFarmingModeIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.PenultMeadowFarmingModeIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETPenultMeadowFarmingModeIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.PreviousMeadowKindIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.PenultimateMeadowKindIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.MainMeadowFarmingModeIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.CornFemaleOccupancyCoeffLabelIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.RapeFemaleOccupancyCoeffLabelIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.SoilStructureIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.WaterloggingIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.HealthStatusIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.MarchCropStateIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.PreviousClimaticConditionsIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.EastSoilCharacteristicsIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.CenterBourgogneSoilCharacteristicsIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.LorraineSoilCharacteristicsIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.MassifCentralSoilCharacteristicsIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.PulseCropRateIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETPulseCropRateIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.MeslinPulseIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.LammasShootIdProperty].Initialize += Initialize_LookupFertiListData;
			// This is the only key taken from MeadowFarmingModeView rather than the plot
			// description view, yet it still goes through the shared list-data handler.
			LookupFertiListDataModule.LookupEvents[MeadowFarmingModeView.MeadowFarmingModeAppCoeffUseIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.CropSystemIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETCropSystemIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.PreviousUndersownCropGrowthLevelIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.VarietyOutletIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.LimingDepthIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETPreviousPastureAgeIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETPenultimatePastureAgeIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.MeadowNBalanceStartDevelopmentIdProperty].Initialize += Initialize_LookupFertiListData;
			// These three keys come from PreviousInputFertilizerView, so the shared list-data
			// handler also serves fields of the previous fertilizer input records and not only the
			// plot description.
			LookupFertiListDataModule.LookupEvents[PreviousInputFertilizerView.BRETOrganicIntakeFreqIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[PreviousInputFertilizerView.NumberOfYearsOfOrgaIntakesIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[PreviousInputFertilizerView.GBRETOrganicIntakeFreqIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.NFOrganicIntakeFreqIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.MeadowOrganicIntakeFreqIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.BRETOrganicIntakeFreqIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.PreviousYearsMeadowFarmingModeIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETPenultimateOrgIntakeSystemIdProperty].Initialize += Initialize_LookupFertiListData;
			// Unlike list-data fields, each of the four pasture-age and lammas-shoot group fields
			// gets its own handler from the group module. So changing one of them does not affect
			// the others.
			LookupFertiGroupModule.LookupEvents[FertiPlotDescriptionView.PastureAgeGpIdProperty].Initialize += Initialize_LookupFertiGroup_PastureAgeGroupId;
			LookupFertiGroupModule.LookupEvents[FertiPlotDescriptionView.PreviousPastureAgeGpIdProperty].Initialize += Initialize_LookupFertiGroup_PreviousPastureAgeGroupId;
			LookupFertiGroupModule.LookupEvents[FertiPlotDescriptionView.PenultimatePastureAgeGpIdProperty].Initialize += Initialize_LookupFertiGroup_PenultimatePastureAgeGroupId;
			LookupFertiGroupModule.LookupEvents[FertiPlotDescriptionView.LammasShootStopGpIdProperty].Initialize += Initialize_LookupFertiGroup_LammasShootStopGroupId;
			// Seven crop fields follow, each with its own handler: current, undersown, previous,
			// penultimate, previous undersown, next and post-next crop. Moving a field to another
			// handler changes only that field's setup.
			LookupCropModule.LookupEvents[FertiPlotDescriptionView.CropIdProperty].Initialize += Initialize_LookupCrop_CropId;
			LookupCropModule.LookupEvents[FertiPlotDescriptionView.UndersownCropIdProperty].Initialize += Initialize_LookupCrop_UndersownCropId;
			LookupCropModule.LookupEvents[FertiPlotDescriptionView.PreviousCropIdProperty].Initialize += Initialize_LookupCrop_PreviousCropId;
			LookupCropModule.LookupEvents[FertiPlotDescriptionView.PenultimateCropIdProperty].Initialize += Initialize_LookupCrop_PenultimateCropId;
			LookupCropModule.LookupEvents[FertiPlotDescriptionView.PreviousUndersownCropIdProperty].Initialize += Initialize_LookupCrop_PreviousUndersownCropId;
			LookupCropModule.LookupEvents[FertiPlotDescriptionView.NextCropIdProperty].Initialize += Initialize_LookupCrop_NextCropId;
			LookupCropModule.LookupEvents[FertiPlotDescriptionView.PostNextCropIdProperty].Initialize += Initialize_LookupCrop_PostNextCropId;
			// These three entries return to the list-data module after the crop block and use the
			// same shared handler as the list fields at the top. Their place after the crop lines
			// makes no difference, since subscription order across separate event entries does not
			// link them.
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETUndersownCropPulseCropRateIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETSecondaryCropPulseCropRateIdProperty].Initialize += Initialize_LookupFertiListData;
			LookupFertiListDataModule.LookupEvents[FertiPlotDescriptionView.GBRETUndersownCropKindIdProperty].Initialize += Initialize_LookupFertiListData;
			// The three yield-unit fields (current, previous, penultimate) share
			// Initialize_LookupUnit, so a change to that handler reaches all three at once.
			LookupUnitModule.LookupEvents[FertiPlotDescriptionView.YieldUnitIdProperty].Initialize += Initialize_LookupUnit;
			LookupUnitModule.LookupEvents[FertiPlotDescriptionView.PreviousYieldUnitIdProperty].Initialize += Initialize_LookupUnit;
			LookupUnitModule.LookupEvents[FertiPlotDescriptionView.PenultimateYieldUnitIdProperty].Initialize += Initialize_LookupUnit;
			// The P2O5, K2O and MgO soil content unit fields share a separate handler,
			// Initialize_LookupUnit_ContentUnit, so they are set up apart from the yield units
			// above.
			LookupUnitModule.LookupEvents[FertiPlotDescriptionView.P2O5SoilContentUnitIdProperty].Initialize += Initialize_LookupUnit_ContentUnit;
			LookupUnitModule.LookupEvents[FertiPlotDescriptionView.K2OSoilContentUnitIdProperty].Initialize += Initialize_LookupUnit_ContentUnit;
			LookupUnitModule.LookupEvents[FertiPlotDescriptionView.MgOSoilContentUnitIdProperty].Initialize += Initialize_LookupUnit_ContentUnit;
			// The residue yield unit field is the only unit field with its own handler,
			// Initialize_LookupResidueUnit.
			LookupUnitModule.LookupEvents[FertiPlotDescriptionView.ResidueYieldUnitIdProperty].Initialize += Initialize_LookupResidueUnit;
			// From here on, each module gets exactly one subscription: city, soil kind, soil
			// analysis, islet and variety, each keyed by its plot description property.
			LookupCityModule.LookupEvents[FertiPlotDescriptionView.CityIdProperty].Initialize += Initialize_LookupCity_CityId;
			LookupSoilKindModule.LookupEvents[FertiPlotDescriptionView.SoilKindIdProperty].Initialize += Initialize_LookupSoilKind_SoilKindId;
			LookupSoilAnalysisModule.LookupEvents[FertiPlotDescriptionView.SoilAnalysisIdProperty].Initialize += Initialize_SoilAnalysis_SoilAnalysisId;
			LookupIsletModule.LookupEvents[FertiPlotDescriptionView.IsletIdProperty].Initialize += Initialize_LookupIslet_IsletId;
			LookupVarietyModule.LookupEvents[FertiPlotDescriptionView.VarietyIdProperty].Initialize += Initialize_LookupVariety_VarietyId;
			// The fertilizer field of the previous fertilizer input view is the only key
			// registered with the supply lookup module.
			LookupSupplyModule.LookupEvents[PreviousInputFertilizerView.FertilizerIdProperty].Initialize += Initialize_LookupSupply_FertilizerId;
			LookupSoilAnalysisDataMethodModule.LookupEvents[FertiPlotDescriptionView.P2O5AnalysisKindIdProperty].Initialize += Initialize_LookupSoilAnalysisDataMethod_P2O5AnalysisKindId;
			LookupOADFertilizingModule.LookupEvents[OADDescriptionView.OADFertilizingIdProperty].Initialize += Initialize_LookupOADFertilizing_OADFertilizingId;
			LookupFarmstarVarietyModule.LookupEvents[OADDescriptionView.OADFarmstarVarietyProperty].Initialize += Initialize_LookupOADFertilizing_OADFarmstarVarietyId;
			LookupVarietyOutletModule.LookupEvents[OADDescriptionView.OADVarietyOutletIdProperty].Initialize += Initialize_LookupOADFertilizing_OADVarietyOutletId;
		}
	}
}
