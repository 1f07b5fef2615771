/*
 * Connects the plot description view's property-change notifications to handlers in the
 * fertilizing input module, so that edits on the description form reach the module's logic. A
 * single method subscribes each property's Changed event. Most are routed to one shared handler,
 * FertiPlotProperty_Changed. The rest go either to a handler shared by a small group of related
 * properties or to a handler dedicated to one property. The meadow farming modes collection is
 * hooked through its item events instead of Changed.
 */
namespace Lanlavik.PV.Core.Fertilizing
{
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.Fertilizing.InputFerti;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.UIEntityForm;

    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        /// <summary>
        /// Only adds subscriptions and reads or writes no plot value itself, so no handler runs
        /// until a description property changes after this call, and changes made before it reach
        /// none of these handlers. A C# event keeps every delegate added with +=, so calling this
        /// method a second time for the same module would register each handler again. Every later
        /// change would then run it twice.
        /// </summary>
        private void InitFertiPlotDescriptionViewEvents()
        {
            // FertiPlotProperty_Changed is the catch-all target for this method, from the BRET
            // organic intake frequency here to the GBRET undersown crop kind at the end. Any
            // change to that handler's behaviour therefore reaches every property routed to it at
            // once.
            FertiPlotDescriptionView.BRETOrganicIntakeFreqIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.CanolaFreshWeightBegWinterProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.CanolaFreshWeightEndWinterProperty.Changed += this.FertiPlotProperty_Changed;
            // NBalanceStartNAbsKindProperty_Changed is shared by three per-crop variants: Canola
            // here, and Cereals and Lin further down. A change to any of the three reaches the
            // same handler.
            FertiPlotDescriptionView.CanolaNBalanceStartNAbsKindProperty.Changed += this.NBalanceStartNAbsKindProperty_Changed;
            // DecimalProperty_Changed receives three numeric soil values in this method: CEC here,
            // H2OpH and TotalCaCO3Content. CEC and H2OpH reach only this handler, while
            // TotalCaCO3Content also reaches the generic one.
            FertiPlotDescriptionView.CECProperty.Changed += this.DecimalProperty_Changed;
            // The regional soil characteristic ids all route to the generic handler, with no
            // region-specific handler: CenterBourgogne here, and East, Lorraine and MassifCentral
            // below.
            FertiPlotDescriptionView.CenterBourgogneSoilCharacteristicsIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.CerealsNBalanceStartNAbsKindProperty.Changed += this.NBalanceStartNAbsKindProperty_Changed;
            // The texture values all share the generic handler: clay content, coarse and fine
            // sand, coarse and fine silt, and further down little stone content.
            FertiPlotDescriptionView.ClayContentProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.CNRatioProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.CoarseSandProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.CoarseSiltProperty.Changed += this.FertiPlotProperty_Changed;
            // Corn and Rape female occupancy coefficient labels share
            // FemaleOccupancyCoeffLabelIdProperty_Changed, so that handler is reached from either
            // crop's label.
            FertiPlotDescriptionView.CornFemaleOccupancyCoeffLabelIdProperty.Changed += this.FemaleOccupancyCoeffLabelIdProperty_Changed;
            FertiPlotDescriptionView.RapeFemaleOccupancyCoeffLabelIdProperty.Changed += this.FemaleOccupancyCoeffLabelIdProperty_Changed;
            // CropIdProperty has its own handler and is not also routed to
            // FertiPlotProperty_Changed here, so in this method a crop change reaches only
            // CropIdProperty_Changed. The same holds for every other property below that names a
            // dedicated handler, apart from TotalCaCO3Content.
            FertiPlotDescriptionView.CropIdProperty.Changed += this.CropIdProperty_Changed;
            FertiPlotDescriptionView.CropSystemIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.DestructionDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.DestructionModeIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.EastSoilCharacteristicsIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.EndingAbsorbDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.EstimatedRemainsProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.FieldOctoberAprilPluvioProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.FieldOctoberFebruaryPluvioProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.FineSandProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.FineSiltProperty.Changed += this.FertiPlotProperty_Changed;
            // Every GBRET-prefixed id, including the three subscribed at the end of the method,
            // goes to the generic handler. No GBRET field has a dedicated handler here.
            FertiPlotDescriptionView.GBRETCropSystemIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.GBRETPenultimateOrgIntakeSystemIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.GBRETPenultimatePastureAgeIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.GBRETPenultMeadowFarmingModeIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.GBRETPreviousPastureAgeIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.GBRETPrevMeadowFarmingModeIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.GBRETPulseCropRateIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.H2OpHProperty.Changed += this.DecimalProperty_Changed;
            // HarvestingDate has a dedicated handler. PreviousHarvestingDate and
            // HaulmStrippingDate go to the generic handler.
            FertiPlotDescriptionView.HarvestingDateProperty.Changed += this.HarvestingDateProperty_Changed;
            FertiPlotDescriptionView.HasPreviousSulfurIntakesProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.HaulmStrippingDateProperty.Changed += this.FertiPlotProperty_Changed;
            // MarchCropStateProperty_Changed is fed by four inputs: HealthStatusId here, and
            // IsWheatOnWheat, SoilStructureId and WaterloggingId below. Editing any of them raises
            // that handler.
            FertiPlotDescriptionView.HealthStatusIdProperty.Changed += this.MarchCropStateProperty_Changed;
            FertiPlotDescriptionView.InputRemainsNH4Horizon1Property.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.InputRemainsNH4Horizon2Property.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.InputRemainsNO3Horizon1Property.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.InputRemainsNO3Horizon2Property.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.InputRemainsNO3Horizon3Property.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.InputRemainsNO3Horizon4Property.Changed += this.FertiPlotProperty_Changed;
            // The two irrigation concentrations and the irrigation quantity share
            // IrrigationProperty_Changed. The IsIrrigated and IsIrrigatedPrevious flags just below
            // each get their own handler.
            FertiPlotDescriptionView.IrrigationConcentrationP2O5Property.Changed += this.IrrigationProperty_Changed;
            FertiPlotDescriptionView.IrrigationConcentrationNO3Property.Changed += this.IrrigationProperty_Changed;
            FertiPlotDescriptionView.IrrigationQuantityProperty.Changed += this.IrrigationProperty_Changed;
            FertiPlotDescriptionView.IsDrainedProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.IsFrostRivenPulseCropAssociatedProperty.Changed += this.IsFrostRivenPulseCropAssociatedProperty_Changed;
            FertiPlotDescriptionView.IsIrrigatedProperty.Changed += this.IsIrrigatedProperty_Changed;
            // IsIrrigatedPrevious is handled apart from the previous and penultimate irrigation
            // intake amounts, which both go to the generic handler.
            FertiPlotDescriptionView.IsIrrigatedPreviousProperty.Changed += this.IsIrrigatedPreviousProperty_Changed;
            FertiPlotDescriptionView.IsWheatOnWheatProperty.Changed += this.MarchCropStateProperty_Changed;
            // A soil content and its unit id both feed the generic handler, so changing either
            // value raises it. The same pairing recurs for MgO and P2O5.
            FertiPlotDescriptionView.K2OSoilContentProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.K2OSoilContentUnitIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.LammasShootIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.LammasShootStopGpIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.LimingDepthIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.LinNBalanceStartDevelopmentIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.LinNBalanceStartNAbsKindProperty.Changed += this.NBalanceStartNAbsKindProperty_Changed;
            FertiPlotDescriptionView.LittleStoneContentProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.LivestockUnitDaysFarmingModeProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.LivestockUnitFarmingModeProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.LorraineSoilCharacteristicsIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MainMeadowFarmingModeIdProperty.Changed += this.FertiPlotProperty_Changed;
            // MarchCropStateId itself is routed to the generic handler, not to
            // MarchCropStateProperty_Changed, which only serves the four inputs listed above.
            FertiPlotDescriptionView.MarchCropStateIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MassifCentralSoilCharacteristicsIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MeadowDaysFarmingModeProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MeadowDestrEffectSeasonKindIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MeadowDestrSince10YearsProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MeadowFarmingModeAppCoeffUseIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MeadowNBalanceStartDevelopmentIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MeadowOrganicIntakeFreqIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MeslinPulseIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MgOSoilContentProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.MgOSoilContentUnitIdProperty.Changed += this.FertiPlotProperty_Changed;
            // The absorbed nitrogen values for Canola, Cereals and Lin go to the generic handler.
            // Their matching NAbsKind selectors share NBalanceStartNAbsKindProperty_Changed.
            FertiPlotDescriptionView.NAbsorbedCanolaProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.NAbsorbedCerealsProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.NAbsorbedLinProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.NBalanceStartDensityProperty.Changed += this.FertiPlotProperty_Changed;
            // NBalanceStartDevelopmentId and NBalanceStartingDate each have a dedicated handler.
            // The Lin and Meadow development ids, NBalanceStartDensity and
            // PrevNBalanceStartingDate use the generic one.
            FertiPlotDescriptionView.NBalanceStartDevelopmentIdProperty.Changed += this.NBalanceStartDevelopmentIdProperty_Changed;
            FertiPlotDescriptionView.NBalanceStartingDateProperty.Changed += this.NBalanceStartingDateProperty_Changed;
            FertiPlotDescriptionView.NextCropIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.NextUndersownCropIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.NextUndersownCropSowingDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.NFOrganicIntakeFreqIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.NitrogenDoseComputeKindIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.NumberOfTillersIdProperty.Changed += this.FertiPlotProperty_Changed;
            // ObjectiveYield is the only yield value with a dedicated handler. TheoricYield and
            // the previous and penultimate yields route to the generic handler.
            FertiPlotDescriptionView.ObjectiveYieldProperty.Changed += this.ObjectiveYieldProperty_Changed;
            FertiPlotDescriptionView.OrganicMatterProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.P2O5AnalysisKindIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.P2O5SoilContentProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.P2O5SoilContentUnitIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PastureAgeGpIdProperty.Changed += this.FertiPlotProperty_Changed;
            // Among the penultimate-season fields, only the crop id and the residues id have
            // dedicated handlers. Dates, doses, meadow kind, pasture age and yields go to the
            // generic handler.
            FertiPlotDescriptionView.PenultimateCropIdProperty.Changed += this.PenultimateCropIdProperty_Changed;
            FertiPlotDescriptionView.PenultimateDestructionDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultimateIrrigationIntakesProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultimateMeadowKindIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultimateMineralIntakeDoseKProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultimateMineralIntakeDoseMGProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultimateMineralIntakeDosePProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultimatePastureAgeGpIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultimateResiduesIdProperty.Changed += this.PenultimateResiduesIdProperty_Changed;
            FertiPlotDescriptionView.PenultimateYieldProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultimateYieldResiduesProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultimateYieldUnitIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PenultMeadowFarmingModeIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PostNextCropIdProperty.Changed += this.FertiPlotProperty_Changed;
            // On the previous-season side, the climatic conditions, crop, residues and undersown
            // crop ids each get their own handler. The previous mineral doses, dates and yields
            // stay on the generic handler.
            FertiPlotDescriptionView.PreviousClimaticConditionsIdProperty.Changed += this.PreviousClimaticConditionsIdProperty_Changed;
            FertiPlotDescriptionView.PreviousCropIdProperty.Changed += this.PreviousCropIdProperty_Changed;
            FertiPlotDescriptionView.PreviousCropKindIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousDestructionDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousHarvestingDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousIrrigationIntakesProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousMeadowKindIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousMineralIntakeDoseKProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousMineralIntakeDoseMGProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousMineralIntakeDoseNProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousMineralIntakeDosePProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousMineralizedNitrogenProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousPastureAgeGpIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousPlotIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousRemainsAfterWinterProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousResiduesIdProperty.Changed += this.PreviousResiduesIdProperty_Changed;
            FertiPlotDescriptionView.PreviousUndersownCropGrowthLevelIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousUndersownCropIdProperty.Changed += this.PreviousUndersownCropIdProperty_Changed;
            FertiPlotDescriptionView.PreviousYearsMeadowFarmingModeIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousYieldProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousYieldResiduesProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PreviousYieldUnitIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PrevMeadowFarmingModeIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PrevNBalanceStartingDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PrevUndersownCropDestructDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.PulseCropRateIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.RaisingDateProperty.Changed += this.FertiPlotProperty_Changed;
            // RemainsDataSourceKind has a dedicated handler. The remain quantities themselves,
            // such as RemainsBegWinter, EstimatedRemains and the InputRemains horizons, are routed
            // to the generic handler.
            FertiPlotDescriptionView.RemainsDataSourceKindProperty.Changed += this.RemainsDataSourceKindProperty_Changed;
            FertiPlotDescriptionView.RemainsBegWinterProperty.Changed += this.FertiPlotProperty_Changed;
            // ResiduAnalysisDate is spelled this way on the view, and its handler name follows the
            // same spelling.
            FertiPlotDescriptionView.ResiduAnalysisDateProperty.Changed += this.ResiduAnalysisDateProperty_Changed;
            FertiPlotDescriptionView.ResiduesBurrying10YearsFreqIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.ResiduesIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.SamplingDepthProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.SeasonKindIdProperty.Changed += this.FertiPlotProperty_Changed;
            // SoilAnalysisDataSourceKind and SoilAnalysisId each have a dedicated handler. The
            // individual soil contents and analysis fields go to the generic handler.
            FertiPlotDescriptionView.SoilAnalysisDataSourceKindProperty.Changed += this.SoilAnalysisDataSourceKindProperty_Changed;
            FertiPlotDescriptionView.SoilAnalysisIdProperty.Changed += this.SoilAnalysisIdProperty_Changed;
            FertiPlotDescriptionView.SoilDepthProperty.Changed += this.FertiPlotProperty_Changed;
            // SoilKindId has its own handler. SoilTextureKindId and SoilDepth route to the generic
            // one.
            FertiPlotDescriptionView.SoilKindIdProperty.Changed += this.SoilKindIdProperty_Changed;
            FertiPlotDescriptionView.SoilStructureIdProperty.Changed += this.MarchCropStateProperty_Changed;
            FertiPlotDescriptionView.SoilTextureKindIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.SowingDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.TheoricYieldProperty.Changed += this.FertiPlotProperty_Changed;
            // TotalCaCO3Content is the one property given two handlers in this method. A multicast
            // event calls its delegates in the order they were added, so each change runs
            // FertiPlotProperty_Changed first and DecimalProperty_Changed second. Swapping these
            // two lines swaps that order.
            FertiPlotDescriptionView.TotalCaCO3ContentProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.TotalCaCO3ContentProperty.Changed += this.DecimalProperty_Changed;
            FertiPlotDescriptionView.TotalCarbonProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.UndersownCrop10YearsFreqIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.UndersownCropDestructionDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.UndersownCropGrowthLevelIdProperty.Changed += this.FertiPlotProperty_Changed;
            // UndersownCropId has a dedicated handler. The other undersown crop fields, including
            // kind, growth level and sowing and destruction dates, go to the generic handler.
            FertiPlotDescriptionView.UndersownCropIdProperty.Changed += this.UndersownCropIdProperty_Changed;
            FertiPlotDescriptionView.UndersownCropKindIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.UndersownCropSowingDateProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.UsefulTankProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.UseMinValueDoseProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.HasVegetableRotationProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.VarietyIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.VarietyOutletIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.WaterloggingIdProperty.Changed += this.MarchCropStateProperty_Changed;
            FertiPlotDescriptionView.WinterPluviometryIdProperty.Changed += this.FertiPlotProperty_Changed;
            // YieldUnitId has its own handler. PreviousYieldUnitId and PenultimateYieldUnitId
            // route to the generic one.
            FertiPlotDescriptionView.YieldUnitIdProperty.Changed += this.YieldUnitIdProperty_Changed;

            // MeadowFarmingModesProperty is the only entry hooked on item events instead of
            // Changed. DeleteItems and PreviewAddItem each get their own handler, and this method
            // subscribes no Changed event for this collection.
            FertiPlotDescriptionView.MeadowFarmingModesProperty.DeleteItems += this.MeadowFarmingModesProperty_DeleteItems;
            FertiPlotDescriptionView.MeadowFarmingModesProperty.PreviewAddItem += this.MeadowFarmingModesProperty_PreviewAddItem;

            // These three GBRET ids are subscribed after the collection events. Each subscribes a
            // different event, so their place in the method does not change which handler runs or
            // when.
            FertiPlotDescriptionView.GBRETUndersownCropPulseCropRateIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.GBRETSecondaryCropPulseCropRateIdProperty.Changed += this.FertiPlotProperty_Changed;
            FertiPlotDescriptionView.GBRETUndersownCropKindIdProperty.Changed += this.FertiPlotProperty_Changed;
        }
    }
}
