/*
 * Gathers, in one mutable object, what the fertilizing calculation reads for one plot. This covers
 * the plot's identity and farm, its crops over several years, and its soil, analysis, residue,
 * irrigation, meadow and rainfall inputs. It also holds the figures that start the nitrogen
 * balance and one result object per element beside those inputs. Nothing is computed here: every
 * member is a plain auto-property that callers fill and read.
 */
using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Fertilizing data of a plot: the crops, the start of the nitrogen balance (per crop family: cereals, canola,
    /// lin), the soil's CEC, and the result of each element.
    /// </summary>
    public class FertiPlotDescription
    {
        /// <summary>Ferti crop code the plot had before its crop was changed.</summary>
        public string OldCropCode { get; set; }

        /// <summary>
        /// Like most measured inputs here, CEC is nullable, so null means no value was given and
        /// stays distinct from a real zero.
        /// </summary>
        public decimal? CEC { get; set; }

        #region Start of the nitrogen balance

        /// <summary>Development level at the start of the balance (a FertiNBalanceStartDevelopmentLevel data value).</summary>
        public int? NBalanceStartDevelopmentId { get; set; }

        /// <summary>
        /// Each crop family has its own data-source kind for its start-of-balance absorbed
        /// nitrogen. Each kind pairs with its own value below: Cereals with NAbsorbedCereals,
        /// Canola with NAbsorbedCanola and Lin with NAbsorbedLin. The three are set independently
        /// of one another.
        /// </summary>
        public FertiDataSourceKind CerealsNBalanceStartNAbsKind { get; set; }

        public FertiDataSourceKind CanolaNBalanceStartNAbsKind { get; set; }

        public FertiDataSourceKind LinNBalanceStartNAbsKind { get; set; }

        public decimal? NAbsorbedCereals { get; set; }

        public Guid? NumberOfTillersId { get; set; }

        public decimal? NBalanceStartDensity { get; set; }

        public decimal? NAbsorbedCanola { get; set; }

        public decimal? CanolaFreshWeightBegWinter { get; set; }

        public decimal? CanolaFreshWeightEndWinter { get; set; }

        public decimal? NAbsorbedLin { get; set; }

        /// <summary>
        /// NBalanceStartDevelopmentId is an int, while the lin and meadow start development ids are
        /// Guids, so the two kinds of id cannot be compared or swapped.
        /// </summary>
        public Guid? LinNBalanceStartDevelopmentId { get; set; }

        #endregion

        #region Results per element

        /// <summary>
        /// Each element result is a separate object that is null until assigned. Code reading a
        /// result has to check for null first, and replacing one result leaves the others
        /// untouched.
        /// </summary>
        public FertiPlotNResult FertiPlotNResult { get; set; }

        public FertiPlotPResult FertiPlotPResult { get; set; }

        public FertiPlotKResult FertiPlotKResult { get; set; }

        public FertiPlotMGResult FertiPlotMGResult { get; set; }

        public FertiPlotSResult FertiPlotSResult { get; set; }

        public FertiPlotCaOResult FertiPlotCaOResult { get; set; }

        #endregion

        // Crops of the plot at each level (PlotCropInfoLevels), as the fertilizing helper collects them.
        public Guid? CropId { get; set; }

        /// <summary>
        /// The crop chain runs penultimate, previous, current, next and post-next, with undersown
        /// crops tracked beside the previous, current and next ones. Each is a nullable id, so a
        /// missing link is null rather than a placeholder.
        /// </summary>
        public Guid? PreviousCropId { get; set; }

        public Guid? PenultimateCropId { get; set; }

        public Guid? UndersownCropId { get; set; }

        public Guid? PreviousUndersownCropId { get; set; }

        public Guid? NextCropId { get; set; }

        public Guid? PostNextCropId { get; set; }

        public Guid? NextUndersownCropId { get; set; }

        public Guid? PlotCropId { get; set; }

        #region Plot, dates, soil, residues, history, irrigation, meadow and rainfall

        // As the fertilizing screens, loaders and rules name them. Most ...Id members hold the id of the FertiListData
        // value chosen, of the FertiListDataKind of the same name.

        public decimal? CNRatio { get; set; }

        public Guid? CenterBourgogneSoilCharacteristicsId { get; set; }

        /// <summary>
        /// CityId is a string, unlike the Guid ids around it, so it is matched as text.
        /// </summary>
        public string CityId { get; set; }

        /// <summary>
        /// ClayContent, CoarseSand, CoarseSilt, FineSand, FineSilt and LittleStoneContent are
        /// independent nullable values, and nothing here checks that they add up to any total.
        /// </summary>
        public decimal? ClayContent { get; set; }

        public decimal? CoarseSand { get; set; }

        public decimal? CoarseSilt { get; set; }

        public string Comment { get; set; }

        public bool ComputeToolUse { get; set; }

        public Guid? CornFemaleOccupancyCoeffLabelId { get; set; }

        public Guid? CropSystemId { get; set; }

        public DateTime? DestructionDate { get; set; }

        /// <summary>
        /// DestructionModeId is an int? id, as are P2O5AnalysisKindId and the ...ResiduesId
        /// members, while most other ids here are Guid?. These int ids cannot hold the Guid ids
        /// used elsewhere.
        /// </summary>
        public int? DestructionModeId { get; set; }

        public Guid? EastSoilCharacteristicsId { get; set; }

        public DateTime? EndingAbsorbDate { get; set; }

        public decimal? EstimatedRemains { get; set; }

        /// <summary>
        /// FarmId, HarvestYearId, PlotId, MainPlotId and PlotSupportId are non-nullable, so unlike
        /// the optional ids they can never be null.
        /// </summary>
        public Guid FarmId { get; set; }

        /// <summary>
        /// The monthly rainfall object is null until assigned. It is separate from the
        /// FieldOctober... totals beside it, which are plain values on this class.
        /// </summary>
        public FertiPlotPluvio FertiPlotPluvio { get; set; }

        public string FertiPlotsGroup { get; set; }

        public decimal? FieldOctoberAprilPluvio { get; set; }

        public decimal? FieldOctoberFebruaryPluvio { get; set; }

        public decimal? FineSand { get; set; }

        public decimal? FineSilt { get; set; }

        public Guid? GBRETCropSystemId { get; set; }

        public Guid? GBRETPenultMeadowFarmingModeId { get; set; }

        public Guid? GBRETPenultimateOrgIntakeSystemId { get; set; }

        public Guid? GBRETPenultimatePastureAgeId { get; set; }

        public Guid? GBRETPrevMeadowFarmingModeId { get; set; }

        public Guid? GBRETPreviousPastureAgeId { get; set; }

        public Guid? GBRETPulseCropRateId { get; set; }

        public Guid? GBRETSecondaryCropPulseCropRateId { get; set; }

        public Guid? GBRETUndersownCropKindId { get; set; }

        public Guid? GBRETUndersownCropPulseCropRateId { get; set; }

        public decimal? H2OpH { get; set; }

        /// <summary>
        /// HarvestYearCode is an int held beside the Guid HarvestYearId. The two are set
        /// separately, and nothing here checks one against the other.
        /// </summary>
        public int HarvestYearCode { get; set; }

        public Guid HarvestYearId { get; set; }

        public DateTime? HarvestingDate { get; set; }

        /// <summary>
        /// HasPreviousSulfurIntakes, IsFrostRivenPulseCropAssociated, IsWheatOnWheat,
        /// MeadowDestrSince10Years and UseMinValueDose are short? rather than bool?. They hold
        /// numbers, so code reading them compares values instead of testing a flag.
        /// </summary>
        public short? HasPreviousSulfurIntakes { get; set; }

        public bool? HasVegetableRotation { get; set; }

        public DateTime? HaulmStrippingDate { get; set; }

        public Guid HealthStatusId { get; set; }

        /// <summary>
        /// Remains are split by horizon into two NH4 values and four NO3 values. Each is its own
        /// nullable property, so a horizon with no value stays null.
        /// </summary>
        public decimal? InputRemainsNH4Horizon1 { get; set; }

        public decimal? InputRemainsNH4Horizon2 { get; set; }

        public decimal? InputRemainsNO3Horizon1 { get; set; }

        public decimal? InputRemainsNO3Horizon2 { get; set; }

        public decimal? InputRemainsNO3Horizon3 { get; set; }

        public decimal? InputRemainsNO3Horizon4 { get; set; }

        public decimal? IrrigationConcentrationNO3 { get; set; }

        public decimal? IrrigationConcentrationP2O5 { get; set; }

        public decimal? IrrigationQuantity { get; set; }

        /// <summary>
        /// Some flags here are bool? and can be unknown: IsChecked, IsIrrigated and
        /// HasVegetableRotation. Others are plain bool and read false until set: IsDrained,
        /// IsIrrigatedPrevious, IsExportedGrapeStalks and ComputeToolUse.
        /// </summary>
        public bool? IsChecked { get; set; }

        public bool IsDrained { get; set; }

        public bool IsExportedGrapeStalks { get; set; }

        public short? IsFrostRivenPulseCropAssociated { get; set; }

        public bool? IsIrrigated { get; set; }

        public bool IsIrrigatedPrevious { get; set; }

        public short? IsWheatOnWheat { get; set; }

        /// <summary>
        /// Each soil content (K2O, MgO, P2O5) has its own unit id, set separately from the value.
        /// Converting or comparing contents therefore needs both the value and its unit.
        /// </summary>
        public decimal? K2OSoilContent { get; set; }

        public Guid? K2OSoilContentUnitId { get; set; }

        public Guid? LammasShootId { get; set; }

        public Guid? LammasShootStopGpId { get; set; }

        public Guid LimingDepthId { get; set; }

        public decimal? LittleStoneContent { get; set; }

        public decimal? LivestockUnitDaysFarmingMode { get; set; }

        public decimal? LivestockUnitFarmingMode { get; set; }

        public Guid? LorraineSoilCharacteristicsId { get; set; }

        public Guid? MainMeadowFarmingModeId { get; set; }

        public Guid MainPlotId { get; set; }

        public Guid? MassifCentralSoilCharacteristicsId { get; set; }

        public decimal? MeadowDaysFarmingMode { get; set; }

        public short? MeadowDestrSince10Years { get; set; }

        /// <summary>
        /// MeadowFarmingModes and ResiduAnalysisDatas are collections left null until assigned. No
        /// constructor creates them, so one must be set before anything is added to it.
        /// </summary>
        public MeadowFarmingModeCollection MeadowFarmingModes { get; set; }

        public Guid? MeadowNBalanceStartDevelopmentId { get; set; }

        public Guid MeadowOrganicIntakeFreqId { get; set; }

        public Guid? MeslinPulseId { get; set; }

        public decimal? MgOSoilContent { get; set; }

        public Guid? MgOSoilContentUnitId { get; set; }

        public DateTime? NBalanceStartingDate { get; set; }

        public Guid NFOrganicIntakeFreqId { get; set; }

        public string Name { get; set; }

        public DateTime? NextUndersownCropSowingDate { get; set; }

        public decimal? ObjectiveYield { get; set; }

        public decimal? OrganicMatter { get; set; }

        public int? P2O5AnalysisKindId { get; set; }

        public decimal? P2O5SoilContent { get; set; }

        public Guid? P2O5SoilContentUnitId { get; set; }

        public Guid? PastureAgeGpId { get; set; }

        public Guid? PenultMeadowFarmingModeId { get; set; }

        /// <summary>
        /// The Penultimate... and Previous... members mostly mirror one another. The previous crop
        /// also has members the penultimate lacks, such as its N dose, harvesting date and
        /// mineralized nitrogen.
        /// </summary>
        public DateTime? PenultimateDestructionDate { get; set; }

        public decimal? PenultimateIrrigationIntakes { get; set; }

        public Guid? PenultimateMeadowKindId { get; set; }

        public decimal? PenultimateMineralIntakeDoseK { get; set; }

        public decimal? PenultimateMineralIntakeDoseMG { get; set; }

        public decimal? PenultimateMineralIntakeDoseP { get; set; }

        public Guid? PenultimatePastureAgeGpId { get; set; }

        public int? PenultimateResiduesId { get; set; }

        /// <summary>
        /// Each yield has its own unit id (PenultimateYieldUnitId, PreviousYieldUnitId,
        /// YieldUnitId, ResidueYieldUnitId). Two yields are comparable only once their units are
        /// matched.
        /// </summary>
        public decimal? PenultimateYield { get; set; }

        public decimal? PenultimateYieldResidues { get; set; }

        public Guid? PenultimateYieldUnitId { get; set; }

        public Guid PlotId { get; set; }

        public Guid PlotSupportId { get; set; }

        public Guid? PrevMeadowFarmingModeId { get; set; }

        public DateTime? PrevNBalanceStartingDate { get; set; }

        public DateTime? PrevUndersownCropDestructDate { get; set; }

        public Guid? PreviousClimaticConditionsId { get; set; }

        public DateTime? PreviousDestructionDate { get; set; }

        public DateTime? PreviousHarvestingDate { get; set; }

        public decimal? PreviousIrrigationIntakes { get; set; }

        public Guid? PreviousMeadowKindId { get; set; }

        public decimal? PreviousMineralIntakeDoseK { get; set; }

        public decimal? PreviousMineralIntakeDoseMG { get; set; }

        public decimal? PreviousMineralIntakeDoseN { get; set; }

        public decimal? PreviousMineralIntakeDoseP { get; set; }

        public decimal? PreviousMineralizedNitrogen { get; set; }

        public Guid? PreviousPastureAgeGpId { get; set; }

        public decimal? PreviousRemainsAfterWinter { get; set; }

        public int? PreviousResiduesId { get; set; }

        public Guid? PreviousUndersownCropGrowthLevelId { get; set; }

        public Guid? PreviousYearsMeadowFarmingModeId { get; set; }

        public decimal? PreviousYield { get; set; }

        public decimal? PreviousYieldResidues { get; set; }

        public Guid? PreviousYieldUnitId { get; set; }

        public Guid? PulseCropRateId { get; set; }

        public DateTime? RaisingDate { get; set; }

        public Guid? RapeFemaleOccupancyCoeffLabelId { get; set; }

        public decimal? RemainsBegWinter { get; set; }

        public FertiDataSourceKind RemainsDataSourceKind { get; set; }

        public ResiduAnalysisDataCollection ResiduAnalysisDatas { get; set; }

        public DateTime? ResiduAnalysisDate { get; set; }

        public decimal? ResidueYield { get; set; }

        public Guid? ResidueYieldUnitId { get; set; }

        public Guid ResiduesBurrying10YearsFreqId { get; set; }

        public int? ResiduesId { get; set; }

        public decimal? SamplingDepth { get; set; }

        public FertiDataSourceKind SoilAnalysisDataSourceKind { get; set; }

        public DateTime? SoilAnalysisDate { get; set; }

        /// <summary>
        /// SoilAnalysisId refers to a soil analysis by id only. The soil contents and
        /// SoilAnalysisDate on this class are separate values and are not refreshed from that
        /// analysis here.
        /// </summary>
        public Guid? SoilAnalysisId { get; set; }

        public decimal? SoilDepth { get; set; }

        public Guid? SoilKindId { get; set; }

        public Guid SoilStructureId { get; set; }

        public DateTime? SowingDate { get; set; }

        public decimal? TheoricYield { get; set; }

        public decimal? TotalCaCO3Content { get; set; }

        public decimal? TotalCarbon { get; set; }

        public Guid UndersownCrop10YearsFreqId { get; set; }

        public DateTime? UndersownCropDestructionDate { get; set; }

        public Guid? UndersownCropGrowthLevelId { get; set; }

        public DateTime? UndersownCropSowingDate { get; set; }

        public UnknownMethodCause UnknownMethodCause { get; set; }

        public short? UseMinValueDose { get; set; }

        public int? UsefulTank { get; set; }

        public Guid? VarietyId { get; set; }

        public Guid? VarietyOutletId { get; set; }

        public Guid WaterloggingId { get; set; }

        public Guid? WinterPluviometryId { get; set; }

        public Guid? YieldUnitId { get; set; }

        #endregion

        /// <summary>
        /// BRETOrganicIntakeFreqId is a Guid? and can be null, unlike NFOrganicIntakeFreqId and
        /// MeadowOrganicIntakeFreqId, which are non-nullable.
        /// </summary>
        public Guid? BRETOrganicIntakeFreqId { get; set; }

        public string CropName { get; set; }

        public bool? IsSensitiveArea { get; set; }

        public Guid? IsletId { get; set; }

        public Guid? MarchCropStateId { get; set; }

        public Guid? MeadowDestrEffectSeasonKindId { get; set; }

        public Guid? MeadowFarmingModeAppCoeffUseId { get; set; }

        public int? MineralIntakeCount { get; set; }

        public Guid? NitrogenDoseComputeKindId { get; set; }

        /// <summary>
        /// OldCropId and OldSoilKindId sit beside CropId and SoilKindId, as OldCropCode does.
        /// Nothing here sets them when CropId or SoilKindId change.
        /// </summary>
        public Guid? OldCropId { get; set; }

        public Guid? OldSoilKindId { get; set; }

        public int? OrganicIntakeCount { get; set; }

        public Lanlavik.PV.Common.Parcels.Plot.PVPlotKinds PVPlotKind { get; set; }

        public Guid? PenultimatePlotId { get; set; }

        public Guid? PreviousCropKindId { get; set; }

        public Guid? PreviousPlotId { get; set; }

        public Guid? SeasonKindId { get; set; }

        public Guid? SoilTextureKindId { get; set; }

        public decimal? Surface { get; set; }

        public Guid? UndersownCropKindId { get; set; }

        /// <summary>The variety of the plot's crop (the ferti plot's VarietyId when loaded).</summary>
        public Guid? PlotVarietyId { get; set; }
    }
}
