/*
 * Groups a large set of fertilizing figures (doses, coefficients, thresholds, remains, rainfall,
 * dates and labels) into one flat, mutable object made only of public auto-properties. No member
 * reads or writes another, so the class keeps no shared state beyond the stored values and needs
 * no call order; an instance is usable as soon as it is constructed. Most members are nullable
 * decimals, so null means "not filled in" and stays distinct from zero, and lifted arithmetic
 * carries it along: 12.5m + null gives null. The other members are int?, short?, DateTime?, string
 * or plain bool, and each of those types limits what that member can hold.
 */
using System;

namespace Lanlavik.PV.Engine.Fertilizing
{ 

	/// <summary>
	/// A plain reference type with no base class other than object, no Equals override and no
	/// validation. Two instances holding identical values are therefore unequal under == and
	/// Equals, and handing an instance to another method shares it, so a change made there shows up
	/// for every holder of the reference.
	/// </summary>
	public class FertiEngineDataOut
	{
		#region Constructeur
        /// <summary>
        /// The body is empty, so every member starts at its type's default: null for each nullable
        /// value and each string, false for the two bool members. Because a public parameterless
        /// constructor exists, object-initializer syntax such as new FertiEngineDataOut { TotalDose
        /// = 120m } works.
        /// </summary>
        public FertiEngineDataOut()
        {

        }
        #endregion //Constructeur

        #region prop

        /// <summary>
        /// Each decimal? member follows the same rules. Reading .Value while it is null throws
        /// InvalidOperationException, and GetValueOrDefault() returns 0m instead, which makes an
        /// unset value look like a real zero. HasValue tells the two cases apart. Comparisons that
        /// involve null are false in both directions, so with ActionAppCoeffUse null, both
        /// ActionAppCoeffUse &gt; 0.5m and ActionAppCoeffUse &lt;= 0.5m evaluate to false.
        /// </summary>
        public decimal? ActionAppCoeffUse { get; set; }
        public decimal? ActionMineralIntakeDose { get; set; }
        public decimal? ActionOrganicIntakeDose { get; set; }
        /// <summary>
        /// Members ending in HDD are stored as decimal?, not DateTime, so they take numeric
        /// arithmetic directly. The class does not convert between them and the DateTime? members
        /// such as EndingAbsorbDate; each pair is filled independently.
        /// </summary>
        public decimal? ActionStartingDateHDD { get; set; }
        public decimal? AnalyzedRemains { get; set; }
        /// <summary>
        /// The Previous, Prev, Penult, Penultimate, AntePenultimate and PreAntePenultimate prefixes
        /// name separate slots, each with its own storage. Nothing in the class moves a current
        /// value into a Previous slot or shifts Previous into Penultimate, so every slot holds only
        /// what was last assigned to it directly.
        /// </summary>
        public decimal? AntePenultimateEffectiveIntake { get; set; }
        public decimal? AppCoeffUse { get; set; }
        public decimal? BeginDateHDD { get; set; }
        /// <summary>
        /// These five band-named members, and the other EMC members further down, are unrelated
        /// fields as far as the class is concerned. It does not check that they sum to anything or
        /// that only one is set, so assigning BetwImpassMinus10AndImpassEMC leaves the others at
        /// null.
        /// </summary>
        public decimal? Betw2xImpassAnd3xImpassEMC { get; set; }
        public decimal? BetwImpassAnd10And2xImpassEMC { get; set; }
        public decimal? BetwImpassAndImpassAnd10EMC { get; set; }
        public decimal? BetwImpassMinus10AndImpassEMC { get; set; }
        public decimal? BetwReinfAndImpassMinus10EMC { get; set; }
        public decimal? ClayCoeff { get; set; }
        /// <summary>
        /// The Computed... members sit beside members of similar meaning, such as the intake doses,
        /// but nothing here derives one from another. ComputedMineralSupplyDose stays null until it
        /// is assigned, whatever MineralIntakeDose holds.
        /// </summary>
        public decimal? ComputedMineralSupplyDose { get; set; }
        public decimal? ComputedOrganicSupplyDose { get; set; }
        public decimal? ComputedRemains { get; set; }
        public decimal? ComputedRemainsAQU { get; set; }
        public decimal? ComputedRemainsMPLR { get; set; }
        public decimal? CropMajorFertiContent { get; set; }
        public decimal? CropNeeds { get; set; }
        /// <summary>
        /// String members such as this one default to null and accept any text, including an empty
        /// string. Equality with == on strings is ordinal and case-sensitive, so values that differ
        /// only in case compare unequal.
        /// </summary>
        public string CropNeedsKind { get; set; }
        public decimal? CropRequirement { get; set; }
        public string CropSeasonKind { get; set; }
        public decimal? CropSkipThresholdContent { get; set; }
        public decimal? CulturalPlotHistoryFact { get; set; }
        public decimal? DefaultFertilizerEquivCoef { get; set; }
        public decimal? DefaultRootingDepth { get; set; }
        public decimal? DoseAfterIntake { get; set; }
        public decimal? DoseBeforeIntake { get; set; }
        /// <summary>
        /// EMC is a plain decimal? like the band members above. Setting it does not fill or clear
        /// any of them, and setting them does not fill it.
        /// </summary>
        public decimal? EMC { get; set; }
        public decimal? EndAbsorbDateHDD { get; set; }
        /// <summary>
        /// This is one of only four DateTime? members, next to the numeric EndAbsorbDateHDD on the
        /// line above. Setting one does not fill the other, so a reader that needs both must check
        /// HasValue on each.
        /// </summary>
        public DateTime? EndingAbsorbDate { get; set; }
        public decimal? EndAbsorbToActionStartHDD { get; set; }
        public decimal? EndAbsorbToDestrUndersownCropMineral { get; set; }
        public decimal? EndDateHDD { get; set; }
        public string FertiCropBotanicalSpecies { get; set; }
        /// <summary>
        /// FertilizerEquivalenceCoeff and FertilizerEquivCoeff are two distinct properties with
        /// separate storage. Writing 0.6m to one leaves the other null, so each reader gets the
        /// value of exactly the name it uses.
        /// </summary>
        public decimal? FertilizerEquivalenceCoeff { get; set; }
        public decimal? FertilizerEquivCoeff { get; set; }
        public decimal? FirstOctoberMin { get; set; }
        public decimal? Greater3xImpassEMC { get; set; }
        public decimal? GreaterMaxSoilContentEMC { get; set; }
        public decimal? NullEMC { get; set; }
        public decimal? HumusMineralisation { get; set; }
        public decimal? HumusMineralisationHDD { get; set; }
        public decimal? InclusiveDoseBeforeIntakeCrop { get; set; }
        public decimal? IrrigationIntakes { get; set; }
        public decimal? IrrigationIntakesPhosphorus { get; set; }
        public decimal? K2OPenultimateEffectiveIntake { get; set; }
        public decimal? K2OPreviousEffectiveIntake { get; set; }
        public decimal? LessThanReinfTreshContentEMC { get; set; }
        public decimal? LimestoneCoeff { get; set; }
        public decimal? LittleStoneContent { get; set; }
        public decimal? MainOffset { get; set; }
        public decimal? MaxDoseByCropForCurrentCrop { get; set; }
        /// <summary>
        /// MaxTotalDose and MinTotalDose are independent setters. The class never compares them, so
        /// a minimum of 50 with a maximum of 30 is accepted as it is.
        /// </summary>
        public decimal? MaxTotalDose { get; set; }
        public decimal? MeadowNeedsCoeff { get; set; }
        public decimal? MeadowNExported { get; set; }
        public decimal? MgPreviousEffectiveIntake { get; set; }
        public decimal? MgPenultimateEffectiveIntake { get; set; }
        public decimal? MinCoeff { get; set; }
        public decimal? MineralIntakeDose { get; set; }
        public decimal? MinTotalDose { get; set; }
        public decimal? NBalanceStartDateHDD { get; set; }
        public decimal? NBalanceStartNAbsorbed { get; set; }
        public decimal? NBalanceStartToActionStartHDD { get; set; }
        public decimal? NextBeginDateHDD { get; set; }
        public decimal? NH4VolatilizationRate { get; set; }
        public decimal? NIntakeAfterNBalanceStartContent { get; set; }
        public decimal? NIntakeBeforNBalanceStartContent { get; set; }
        /// <summary>
        /// Nitrogen takes any decimal, negative or fractional, and the range and precision of
        /// decimal apply. Decimal holds base-ten fractions exactly, so 0.1m + 0.2m equals 0.3m,
        /// unlike the same sum in double.
        /// </summary>
        public decimal? Nitrogen { get; set; }
        public decimal? OrganicIntakeAmmoniaContent { get; set; }
        public decimal? OrganicIntakeDose { get; set; }
        public decimal? OrganicIntakeNOrganicContent { get; set; }
        public decimal? OrganicsContributionRemainsAfterWinter { get; set; }
        public decimal? P2O5MaxContent { get; set; }
        public decimal? P2O5PenultimateEffectiveIntake { get; set; }
        public decimal? P2O5PreviousEffectiveIntake { get; set; }
        public decimal? PastureIntake { get; set; }
        public decimal? PenultCropDestrDateHDD { get; set; }
        public decimal? PenultCropMajorFertiContent { get; set; }
        public decimal? PenultCropSkipThresholdContent { get; set; }
        public decimal? PenultimateCropRequirement { get; set; }
        public decimal? PenultimateCropResiduesContent { get; set; }
        public decimal? PenultimateEMC { get; set; }
        public string PenultimateFertiCropBotanicalSpecies { get; set; }
        public decimal? PenultimateIntake { get; set; }
        public decimal? PenultimatePastureAgeFactor { get; set; }
        public decimal? PenultimatePostponement { get; set; }
        public decimal? PenultimateTheoreticalAmount { get; set; }
        public decimal? PenultimateTheoricalTotalDose { get; set; }
        public decimal? PenultimateYearsWithoutKK2OIntake { get; set; }
        public decimal? PenultimateYearsWithoutP2O5Intake { get; set; }
        public decimal? PenultMaxDoseByCrop { get; set; }
        public decimal? PenultMeadowDestrEffectHDD1 { get; set; }
        public decimal? PenultMeadowDestrEffectHDD2 { get; set; }
        public decimal? PenultMeadowDestrToAbsorbMineral { get; set; }
        public decimal? PenultMeadowFarmingModeFactor { get; set; }
        public decimal? PenultNBalStartMeadowDestrMineral { get; set; }
        public decimal? PenultReinforcementTreshContent { get; set; }
        public decimal? PenultResiduesOffset { get; set; }
        public decimal? PenultTotalDose { get; set; }
        public decimal? PrevCropMajorFertiContent { get; set; }
        public decimal? PrevFertilizerEquivalenceCoeff { get; set; }
        public decimal? PreviousCropDestrDateHDD { get; set; }
        public decimal? PreviousCropNeeds { get; set; }
        public string PreviousCropNeedsKind { get; set; }
        public decimal? PreviousCropPreviousEndDateHDD { get; set; }
        public decimal? PreviousCropRequirement { get; set; }
        public decimal? PreviousCropResiduesContent { get; set; }
        public decimal? PreviousCropSkipThresholdContent { get; set; }
        public decimal? PreviousEMC { get; set; }
        public decimal? PreviousEndDateHDD { get; set; }
        public string PreviousFertiCropBotanicalSpecies { get; set; }
        public decimal? PreviousHumusMineralisation { get; set; }
        public decimal? PreviousInclusiveDoseBeforeIntake { get; set; }
        /// <summary>
        /// This is a plain bool, not bool?, so a fresh instance reads false and an unset flag can't
        /// be told apart from one set to false on purpose.
        /// </summary>
        public bool PreviousInjectedIntakes { get; set; }
        public decimal? PreviousIntake { get; set; }
        public decimal? PreviousMaxDoseByCrop { get; set; }
        public decimal? PreviousMeadowDestrEffect1 { get; set; }
        public decimal? PreviousMineralisation { get; set; }
        public decimal? PreviousNitrogenBalance { get; set; }
        public decimal? PreviousOrganicIntakeDose { get; set; }
        public decimal? PreviousPastureAgeFactor { get; set; }
        public decimal? PreviousPostponement { get; set; }
        /// <summary>
        /// Declared as decimal? despite the name, so it holds numbers only, fractions included. The
        /// class does not restrict it to a set of codes.
        /// </summary>
        public decimal? PreviousNitrogenMaintenanceType { get; set; }
        public decimal? PreviousResiduesOffset { get; set; }
        public decimal? PreviousTheoreticalAmount { get; set; }
        public decimal? PreviousTheoricalTotalDose { get; set; }
        public decimal? PreviousYearsWithoutK2OIntake { get; set; }
        public decimal? PreviousYearsWithoutP2O5Intake { get; set; }
        public decimal? PrevMeadowDayDestrToAbsorbMineral { get; set; }
        public decimal? PrevMeadowDestrEffectHDD1 { get; set; }
        public decimal? PrevMeadowDestrEffectHDD2 { get; set; }
        public decimal? PrevMeadowFarmingModeFactor { get; set; }
        public decimal? PrevNBalStartMeadowDestrMineral { get; set; }
        public decimal? PrevOrgMatterIntakeEffect { get; set; }
        public decimal? PrevReinforcementTreshContent { get; set; }
        public decimal? PrevTotalDose { get; set; }
        public decimal? PulseCropEffect { get; set; }
        public decimal? ReinforcementTreshContent { get; set; }
        public decimal? RemainsAfterHarvest { get; set; }
        public decimal? RemainsAfterHarvestSoilKind { get; set; }
        public decimal? RemainsAfterHarvestWheatOnWheat { get; set; }
        public decimal? RemainsAfterWinter { get; set; }
        public decimal? RemainsAfterWinterCoef { get; set; }
        public decimal? AutumnAppCoeffUse { get; set; }
        /// <summary>
        /// The horizon values are separate numbered properties rather than an array: four NO3
        /// horizons, two NH4 horizons, and three SoilRemainsAfterHarvestHorizon members further
        /// down. Any total over horizons has to add them by name, and a single null makes a lifted
        /// sum null: 20m + 15m + null + 5m gives null.
        /// </summary>
        public decimal? RemainsNH4Horizon1 { get; set; }
        public decimal? RemainsNH4Horizon2 { get; set; }
        public decimal? RemainsNO3Horizon1 { get; set; }
        public decimal? RemainsNO3Horizon2 { get; set; }
        public decimal? RemainsNO3Horizon3 { get; set; }
        public decimal? RemainsNO3Horizon4 { get; set; }
        public decimal? ResiduesNetMineralisation { get; set; }
        public decimal? RootingDepth { get; set; }
        public decimal? SoilDepthForHumusMineral { get; set; }
        public decimal? SoilOrganicNStock { get; set; }
        public decimal? SoilOrganicNStockMinCoeffRetained { get; set; }
        public decimal? StartingActionToEndAbsorbNOrg { get; set; }
        public decimal? StartingActionToNBalanceStartNOrg { get; set; }
        public decimal? TheoricalTotalDose { get; set; }
        public decimal? TheoricDoseBeforeIntake { get; set; }
        public decimal? Threshold1RainAccumulation { get; set; }
        public decimal? Threshold3RainAccumulation { get; set; }
        public decimal? TotalDose { get; set; }
        public decimal? UndersownCropBurryingMineralPart { get; set; }
        public decimal? UndersownCropDestrDateHDD { get; set; }
        public decimal? UndersownCropEffectHDD1 { get; set; }
        public decimal? UndersownCropEffectHDD2 { get; set; }
        public decimal? UndersownCropNRedeliveryCoeff { get; set; }
        public decimal? YearsWithoutK2OIntake { get; set; }
        public decimal? YearsWithoutP2O5Intake { get; set; }
        public decimal? AerialPartsNAbsorbedByPreviousUndersownCrop { get; set; }
        public decimal? AugustEffectiveRainfall { get; set; }
        public decimal? CanolaNBalanceStartNAbsorbed { get; set; }
        public decimal? CanolaSoilSupplies { get; set; }
        public decimal? CropWinterRootAirRatio { get; set; }
        /// <summary>
        /// The ED_ and ETR_ members are independent decimal? fields like the rest, and the class
        /// derives none of them from the monthly rainfall members.
        /// </summary>
        public decimal? ED_0203 { get; set; }
        public decimal? ED_08 { get; set; }
        public decimal? ED_09 { get; set; }
        public decimal? ED_1001 { get; set; }
        public decimal? EffectiveRainfall { get; set; }
        public decimal? ETR_0203 { get; set; }
        public decimal? FebruaryMarchEffectiveRainfall { get; set; }
        public decimal? FebruaryMarchPluvioField { get; set; }
        public decimal? FirstOctoberMinCereals { get; set; }
        public decimal? GrainMaizeSoilSupplies { get; set; }
        public decimal? MeadowDestrEffect { get; set; }
        /// <summary>
        /// MeadowDestRemains and MeadowDestrRemains differ by one letter and are separate
        /// properties. A value written to one is not visible through the other.
        /// </summary>
        public decimal? MeadowDestRemains { get; set; }
        public decimal? MeadowDestrRemains { get; set; }
        public decimal? NAbsorbedByShoot { get; set; }
        public decimal? NLessLeachingByUndersownCrop { get; set; }
        public decimal? NoteOrgMatterIntake { get; set; }
        public decimal? OctoberJanuaryEffectiveRainfall { get; set; }
        public decimal? OctoberJanuaryPluvioField { get; set; }
        public decimal? PenultTheoricalNitrogenBalance { get; set; }
        public decimal? PreAntePenultimateEffectiveIntake { get; set; }
        public decimal? PrevDestrUndersownCropBiomass { get; set; }
        public decimal? PreviousCropWinterRootAirRatio { get; set; }
        public decimal? PreviousHarvestNAbsorbedByUndersownCrop { get; set; }
        public decimal? PreviousLeachingPart1 { get; set; }
        public decimal? PreviousLeachingPart2 { get; set; }
        public decimal? PreviousNitrogenWinterBalance { get; set; }
        public decimal? PreviousRemainsAfterWinter { get; set; }
        public decimal? PreviousTheoricalNitrogenBalance { get; set; }
        public decimal? PreviousUndersownCropCNRatio { get; set; }
        public string PreviousUndersownCropKind { get; set; }
        public decimal? PreviousUndersownCropNeeds { get; set; }
        public decimal? RaisingDateDays { get; set; }
        public decimal? SeptemberEffectiveRainfall { get; set; }
        public decimal? SoilSupplies { get; set; }
        public decimal? SpringCerealSoilSupplies { get; set; }
        public decimal? TheoricalRaisingDateDays { get; set; }
        public decimal? UndersownCropAerialPartsNAbsorbed { get; set; }
        public decimal? UndersownCropEffectOnNLeaching { get; set; }
        /// <summary>
        /// UndersownCropKind1 here and UndersownCropKind further down are separate string
        /// properties, and assigning either leaves the other unchanged.
        /// </summary>
        public string UndersownCropKind1 { get; set; }
        public decimal? UndersownCropWinterRootAirRatio { get; set; }
        public decimal? WinterOtherCerealSoilSupplies { get; set; }
        public decimal? WinterWheatSoilSupplies { get; set; }
        public decimal? CanolaRefNBalanceStartNAbsorbed { get; set; }
        public decimal? CanolaBeginningWinterNAbsorbed { get; set; }
        public decimal? CanolaEndWinterNAbsorbed { get; set; }
        public decimal? NitrogenProvByPulse { get; set; }
        public decimal? AutumnNIntakeAfterNBalanceStartContent { get; set; }
        public decimal? PreviousBeginDateHDD { get; set; }
        public decimal? PreviousCropPreviousBeginDateHDD { get; set; }
        public decimal? PenultimateEndDateHDD { get; set; }
        public decimal? PreviousCropPenultimateEndDateHDD { get; set; }
        public decimal? PreviousCropBeginDateHDD { get; set; }
        public decimal? PreviousCropEndDateHDD { get; set; }
        /// <summary>
        /// The pH threshold members in this block are stored independently. MinCropThresPH is not
        /// computed from CurrentCropThresPH, NextCropThresPH and PostNextCropThresPH: with 6.5, 6.0
        /// and 6.2 assigned to those three, MinCropThresPH still reads null until it is set.
        /// </summary>
        public decimal? ThresPh { get; set; }
        public decimal? UndersownCropEffectContent { get; set; }
        public decimal? NEffIntakeSinceTwoYears { get; set; }
        public decimal? BattanceThreshold { get; set; }
        public decimal? CaOCorrectiveDose { get; set; }
        public decimal? CaOMaintainDose { get; set; }
        public decimal? SeriesThresPH { get; set; }
        public decimal? StructThresPH { get; set; }
        public decimal? BeetThresPH { get; set; }
        public decimal? PastureThresPH { get; set; }
        public decimal? CurrentCropThresPH { get; set; }
        public decimal? NextCropThresPH { get; set; }
        public decimal? PostNextCropThresPH { get; set; }
        public decimal? MinCropThresPH { get; set; }
        public decimal? CaCO3CorrectiveDose { get; set; }
        public decimal? CaOCorrectiveDoseRef { get; set; }
        public decimal? CaOMaintainDoseRef { get; set; }
        /// <summary>
        /// The second of the two plain bool members, so it also starts as false and cannot record
        /// "unknown".
        /// </summary>
        public bool IsCropNeedsKindFixed { get; set; }
        public decimal? LittleStoneContentFactor { get; set; }
        public decimal? ApparentDensity { get; set; }
        public decimal? RecommendedDoseCaO { get; set; }
        public decimal? AnnualDose { get; set; }
        public decimal? BasicAmendment { get; set; }
        public decimal? NeutralizingValueReport { get; set; }
        /// <summary>
        /// AnnualDose, AnnualDose5years and AnnualDoseThisyear are three separate values. The class
        /// does not tie them together, for example by dividing a five-year total by five.
        /// </summary>
        public decimal? AnnualDose5years { get; set; }
        public decimal? AnnualDoseThisyear { get; set; }
        public decimal? NeutralizingContentCalc { get; set; }
        public DateTime? RemainsDateRef { get; set; }
        /// <summary>
        /// These Has... members are int?, not bool, so they accept null, 0, 1 or any other integer.
        /// The class does not restrict them to 0 and 1, and they can't be used directly as a
        /// condition in an if statement without a comparison.
        /// </summary>
        public int? HasSecondaryInStolenFromCorn { get; set; }
        public int? HasSecondaryInStolenWithPFert { get; set; }
        public int? HasSecondaryInStolenWithKFert { get; set; }
        public int? HasPrevSecondaryInStolenFromCorn { get; set; }
        public decimal? OrganicFertilizerIndex { get; set; }
        /// <summary>
        /// Unlike the decimal doses, these are int?. Storing a decimal result needs an explicit
        /// cast, which truncates toward zero: (int)12.7m gives 12 and (int)-12.7m gives -12. Mixing
        /// them with decimal? values in arithmetic converts them implicitly to decimal?, so
        /// MinInclusiveDoseBeforeIntake + InclusiveDoseBeforeIntake yields a decimal?.
        /// </summary>
        public int? MaxSoilBeforeIntake { get; set; }
        public int? MinInclusiveDoseBeforeIntake { get; set; }
        public int? MinInclusiveDoseBeforeIntakePRO { get; set; }
        public int? MinInclusiveDoseBeforeIntakeLEG { get; set; }
        /// <summary>
        /// The numbered coefficient series are individual properties, not collections. The A series
        /// has NMinCoeff 1 to 5 and Unleaching 1 to 4, the B series has Unleaching 1 to 4, and the
        /// K series has Unleaching 1 to 4 and NMinCoeff 1, 2, 4 and 5. Code that loops over an
        /// index has to map each number to its name.
        /// </summary>
        public decimal? A1NMinCoeff { get; set; }
        public decimal? A1Unleaching { get; set; }
        public decimal? A2NMinCoeff { get; set; }
        public decimal? A2Unleaching { get; set; }
        public decimal? A3NMinCoeff { get; set; }
        public decimal? A3Unleaching { get; set; }
        public decimal? A4NMinCoeff { get; set; }
        public decimal? A4Unleaching { get; set; }
        public decimal? A5NMinCoeff { get; set; }
        public decimal? ActionGrowthStageAppCoeffUse { get; set; }
        public decimal? ActionYieldGrowthAppCoeffUse { get; set; }
        public decimal? ApparentDensitySurfaceH1 { get; set; }
        public decimal? B1Unleaching { get; set; }
        public decimal? B2Unleaching { get; set; }
        public decimal? B3Unleaching { get; set; }
        public decimal? B4Unleaching { get; set; }
        public decimal? BritainIntakeFrequencyFactor { get; set; }
        public decimal? CarbonToOrganicMatterRatio { get; set; }
        public decimal? CERHumusMineralisation { get; set; }
        public decimal? CloverAnnualRate { get; set; }
        public decimal? ComputeMeadowDestrEffectPrev { get; set; }
        public decimal? ComputeMeadowDestrEffectPenult { get; set; }
        public decimal? ComputeMeadowDestrEffectPenultClover { get; set; }
        public decimal? ComputeMeadowDestrEffectPrevClover { get; set; }
        public decimal? CornFemaleOccupancyCoeff { get; set; }
        public decimal? CropFixedNeeds { get; set; }
        public decimal? CropNeedsCoeff { get; set; }
        public decimal? CropNeedsMax { get; set; }
        public decimal? CropRemainsAfterHarvest { get; set; }
        public decimal? DefaultCEC { get; set; }
        public decimal? DefaultClayContent { get; set; }
        public decimal? DefaultCNRatio { get; set; }
        public decimal? DefaultLittleStoneContent { get; set; }
        public decimal? DefaultOrganicMatterBySoil { get; set; }
        public decimal? DefaultSoilDepthForHumusMineral { get; set; }
        public decimal? DefaultTotalCaCO3Content { get; set; }
        public decimal? DefaultH2OpH { get; set; }
        public decimal? DefaultFineSiltContent { get; set; }
        public decimal? DefaultCoarseSiltContent { get; set; }
        public decimal? DefaultFineSandContent { get; set; }
        public decimal? DefaultCoarseSandContent { get; set; }
        /// <summary>
        /// There are twelve monthly rainfall defaults, declared in order from August through July.
        /// Each is its own decimal?, so a seasonal sum such as October through January needs all
        /// four months set, or the lifted result is null.
        /// </summary>
        public decimal? DefaultPluvioAugust { get; set; }
        public decimal? DefaultPluvioSeptember { get; set; }
        public decimal? DefaultPluvioOctober { get; set; }
        public decimal? DefaultPluvioNovember { get; set; }
        public decimal? DefaultPluvioDecember { get; set; }
        public decimal? DefaultPluvioJanuary { get; set; }
        public decimal? DefaultPluvioFebruary { get; set; }
        public decimal? DefaultPluvioMarch { get; set; }
        public decimal? DefaultPluvioApril { get; set; }
        public decimal? DefaultPluvioMay { get; set; }
        public decimal? DefaultPluvioJune { get; set; }
        public decimal? DefaultPluvioJuly { get; set; }
        public decimal? DefaultYieldResidues { get; set; }
        public decimal? DestrUndersownCropBiomass { get; set; }
        public decimal? DryHumusMineralisation { get; set; }
        /// <summary>
        /// ExportedPreviousMineralisation1/2, ExportedPrevMineralisation1/2,
        /// ReturnedPreviousMineralisation1/2 and ReturnedPrevMineralisation1/2 are eight distinct
        /// properties. Writing one of the pair under the long spelling leaves the short-spelling
        /// counterpart null.
        /// </summary>
        public decimal? ExportedPreviousMineralisation1 { get; set; }
        public decimal? ExportedPreviousMineralisation2 { get; set; }
        public string FertiBotanicalSpecies { get; set; }
        public decimal? FertilizerCoefInjectedAutumn { get; set; }
        public decimal? FertilizerCoefInjectedSpring { get; set; }
        public decimal? FertilizerCoefInjectedSummer { get; set; }
        public decimal? FertilizerCoefNoInjectedAutumn { get; set; }
        public decimal? FertilizerCoefNoInjectedSpring { get; set; }
        public decimal? FertilizerCoefNoInjectedSummer { get; set; }
        /// <summary>
        /// The seven level coefficients are separate fields numbered only in their names, and
        /// nothing requires them to rise or fall with the level number.
        /// </summary>
        public decimal? FertilizerEquivCoeffLevel1 { get; set; }
        public decimal? FertilizerEquivCoeffLevel2 { get; set; }
        public decimal? FertilizerEquivCoeffLevel3 { get; set; }
        public decimal? FertilizerEquivCoeffLevel4 { get; set; }
        public decimal? FertilizerEquivCoeffLevel5 { get; set; }
        public decimal? FertilizerEquivCoeffLevel6 { get; set; }
        public decimal? FertilizerEquivCoeffLevel7 { get; set; }
        public decimal? FertilizerIntakeEffects { get; set; }
        public decimal? GEHumusMineralisation { get; set; }
        public decimal? GrassNContent { get; set; }
        public decimal? HDDTab { get; set; }
        public decimal? HumusMineralisationCereals { get; set; }
        public decimal? HumusMineralisationCorn { get; set; }
        public decimal? HumusMineralisationMax { get; set; }
        public decimal? HumusMineralisationMin { get; set; }
        public decimal? InclusiveDosePrevHumusMineralisation { get; set; }
        public decimal? InclusiveNeedsByCycleDuration { get; set; }
        public decimal? InclusiveNeedsByRegion { get; set; }
        public decimal? IntakeFrequencyFactor { get; set; }
        public decimal? IntakeModeVolatBurriedCoeff { get; set; }
        public decimal? IntakeModeVolatilizationCoeff { get; set; }
        public decimal? IntakeModeVolatUnburriedCoeff { get; set; }
        public decimal? IrrigatedHumusMineralisation { get; set; }
        public decimal? K1NMinCoeff { get; set; }
        public decimal? K1Unleaching { get; set; }
        public decimal? K2Unleaching { get; set; }
        public decimal? K3Unleaching { get; set; }
        public decimal? K4Unleaching { get; set; }
        public decimal? K2NMinCoeff { get; set; }
        public decimal? K2OCropCoeffRequirement1 { get; set; }
        public decimal? K2OCropCoeffRequirement2 { get; set; }
        public decimal? K2OCropResiduesContent { get; set; }
        /// <summary>
        /// K2OEMCCase1 to 7 here and P2O5EMCCase1 to 7 further down are fourteen separate values.
        /// The class does not pick the case that applies, so choosing the matching one by number
        /// happens outside these properties.
        /// </summary>
        public decimal? K2OEMCCase1 { get; set; }
        public decimal? K2OEMCCase2 { get; set; }
        public decimal? K2OEMCCase3 { get; set; }
        public decimal? K2OEMCCase4 { get; set; }
        public decimal? K2OEMCCase5 { get; set; }
        public decimal? K2OEMCCase6 { get; set; }
        public decimal? K2OEMCCase7 { get; set; }
        public decimal? K2OMajorFertilizerContent { get; set; }
        public decimal? K2OMaxContent { get; set; }
        public decimal? K2OMinDose { get; set; }
        public decimal? K2OReinforcementTreshContentReq1 { get; set; }
        public decimal? K2OReinforcementTreshContentReq2 { get; set; }
        public decimal? K2OReinforcementTreshContentReq3 { get; set; }
        public decimal? K2OReinforcementTreshContentReq4 { get; set; }
        public decimal? K2ORequirement { get; set; }
        public decimal? K2OSkipThresholdRequirement1 { get; set; }
        public decimal? K2OSkipThresholdRequirement2 { get; set; }
        public decimal? K2OSkipThresholdRequirement3 { get; set; }
        public decimal? K2OSkipThresholdRequirement4 { get; set; }
        public decimal? K4NMinCoeff { get; set; }
        public decimal? K5NMinCoeff { get; set; }
        public decimal? KConstant { get; set; }
        public decimal? KFertilizerEquivCoeff { get; set; }
        public decimal? KineticsOfMeadowDestrCoeffA { get; set; }
        public decimal? KineticsOfMeadowDestrCoeffK { get; set; }
        public decimal? KineticsOfMeadowDestrRemains { get; set; }
        public decimal? KPostponementCoeff { get; set; }
        public decimal? LargeCropHumusMineralisation { get; set; }
        public decimal? LargeCropNeedsCoeffByYield { get; set; }
        public string LargeCropNeedsKind { get; set; }
        public decimal? LinNBalanceStart { get; set; }
        public decimal? LorHumusMineralisation { get; set; }
        public decimal? MaxClayCoeff { get; set; }
        public decimal? MaxClayContent { get; set; }
        public decimal? MaxCropRootingDepth { get; set; }
        public decimal? MaxDoseK2OByCrop { get; set; }
        public decimal? MaxDoseP2O5ByCrop { get; set; }
        public decimal? MaxLimestoneCoeff { get; set; }
        public decimal? MaxOrganicFertilizerHDD { get; set; }
        public decimal? MaxSoilRootingDepth { get; set; }
        public decimal? MaxTotalCaCO3Content { get; set; }
        public decimal? MCHumusMineralisation { get; set; }
        public decimal? MeadowAppCoeffUse { get; set; }
        public decimal? MeadowCoeff { get; set; }
        public decimal? MeadowDestr10YearsFact { get; set; }
        public decimal? MeadowDestructionEffect { get; set; }
        public string MeadowDestrEffectSeasonKind { get; set; }
        public decimal? MeadowFarmingModeFactor { get; set; }
        public decimal? MeadowInclusiveDoseBeforeIntake { get; set; }
        public decimal? MeadowInclusiveDoseCoeff { get; set; }
        public decimal? MeadowNContent { get; set; }
        public decimal? MgReinforcementTreshContentReq1 { get; set; }
        public decimal? MgReinforcementTreshContentReq2 { get; set; }
        public decimal? MgSkipThresholdRequirement1 { get; set; }
        public decimal? MgSkipThresholdRequirement2 { get; set; }
        public decimal? MinClayCoeff { get; set; }
        public decimal? MinClayContent { get; set; }
        public decimal? MineralFertilizerEquivCoeffN { get; set; }
        public decimal? MinLimestoneCoeff { get; set; }
        public decimal? MinTotalCaCO3Content { get; set; }
        public decimal? N2GrowthStageAppCoeffUse { get; set; }
        public decimal? N2YieldGrowthStageAppCoeffUse { get; set; }
        public decimal? NeedsCoefByVarietyYieldGeography { get; set; }
        public decimal? NeedsCoeff { get; set; }
        public decimal? NeedsCoeffByVariety { get; set; }
        public decimal? NeedsCoeffByVarietyGeography { get; set; }
        public decimal? NeedsCoeffQualityByVariety { get; set; }
        public decimal? NeedsCoeffByYield { get; set; }
        public decimal? NeedsCoeffByVarDurumWheat { get; set; }
        public string NeedsKind { get; set; }
        public decimal? NonAbsorbDelay { get; set; }
        public decimal? NSNPCHumusMineralisation { get; set; }
        public decimal? OrganicMatterFraction { get; set; }
        public decimal? P2O5CropResiduesContent { get; set; }
        /// <summary>
        /// The P2O5 threshold and maximum-content members come in three parallel families named
        /// Dyer, JH or JoretH or JoretHebert, and Olsen. Each family member is set independently,
        /// and several can hold values at once.
        /// </summary>
        public decimal? P2O5DyerSkipThresholdContent1 { get; set; }
        public decimal? P2O5DyerSkipThresholdContent2 { get; set; }
        public decimal? P2O5DyerSkipThresholdContent3 { get; set; }
        public decimal? P2O5EMCCase1 { get; set; }
        public decimal? P2O5EMCCase2 { get; set; }
        public decimal? P2O5EMCCase3 { get; set; }
        public decimal? P2O5EMCCase4 { get; set; }
        public decimal? P2O5EMCCase5 { get; set; }
        public decimal? P2O5EMCCase6 { get; set; }
        public decimal? P2O5EMCCase7 { get; set; }
        public decimal? P2O5JHSkipThresholdContent1 { get; set; }
        public decimal? P2O5JHSkipThresholdContent2 { get; set; }
        public decimal? P2O5JHSkipThresholdContent3 { get; set; }
        public decimal? P2O5MajorFertilizerContent { get; set; }
        public decimal? P2O5MaxContentDyer { get; set; }
        public decimal? P2O5MaxContentJoretHebert { get; set; }
        public decimal? P2O5MaxContentOlsen { get; set; }
        public decimal? P2O5MinDose { get; set; }
        public decimal? P2O5OlsenSkipThresholdContent1 { get; set; }
        public decimal? P2O5OlsenSkipThresholdContent2 { get; set; }
        public decimal? P2O5OlsenSkipThresholdContent3 { get; set; }
        public decimal? P2O5PostponementCoeff { get; set; }
        public decimal? P2O5ReinforcementTreshContentReq1JoretH { get; set; }
        public decimal? P2O5ReinforcementTreshContentReq1Olsen { get; set; }
        public decimal? P2O5ReinforcementTreshContentReq2Dyer { get; set; }
        public decimal? P2O5ReinforcementTreshContentReq2JoretH { get; set; }
        public decimal? P2O5ReinforcementTreshContentReq2Olsen { get; set; }
        public decimal? P2O5ReinforcementTreshContentReq3Dyer { get; set; }
        public decimal? P2O5ReinforcementTreshContentReq3JoretH { get; set; }
        public decimal? P2O5ReinforcementTreshContentReq3Olsen { get; set; }
        public decimal? P2O5Requirement { get; set; }
        /// <summary>
        /// This member's spelling puts the 5 after Reinforcement rather than after P2O, so a search
        /// for the P2O5Reinforcement prefix used by its Dyer siblings does not find it.
        /// </summary>
        public decimal? P2OReinforcement5TreshContentReq1Dyer { get; set; }
        public decimal? PastureAgeCoeff { get; set; }
        public decimal? PastureIntakeLammasShootStop { get; set; }
        public decimal? PermanentMeadowAppCoeffUse { get; set; }
        public decimal? PFertilizerEquivCoeff { get; set; }
        public decimal? PreviousCropInclusiveNeeds { get; set; }
        public string PreviousCropKind { get; set; }
        public decimal? PreviousMineralizedNitrogen { get; set; }
        public decimal? PreviousNeedBuriedResidues { get; set; }
        public decimal? PreviousNeedExportedResidues { get; set; }
        public decimal? PreviousNitrogenMineralizedCoeff { get; set; }
        public decimal? PreviousYieldCoeff { get; set; }
        public decimal? PrevOrgMatterIntakeEffectTab { get; set; }
        public decimal? PrevReferentialMeadowDestrEffect { get; set; }
        public decimal? PrevResiduesEffect { get; set; }
        public decimal? PulseCropUptakeRatio { get; set; }
        public decimal? PulseNitrogenContent { get; set; }
        public decimal? ReferentialAppCoeffUse { get; set; }
        public decimal? ReferentialPreviousMineralizedNitrogen { get; set; }
        public decimal? RefPrevMineralizedNBySoilAndIrrigStatus { get; set; }
        public decimal? ReferentialRemains { get; set; }
        public decimal? RefNBalanceStartNAbsorbed { get; set; }
        public decimal? RefNoteOrgMatterIntake { get; set; }
        public decimal? MeadowRefOrgMatterIntake { get; set; }
        public decimal? GBRETGCRefOrgMatterIntake { get; set; }
        public decimal? RefRemainsAfterHarvestWheatOnWheat { get; set; }
        /// <summary>
        /// ReturnedPreviousMineralisation1/2 here and ReturnedPrevMineralisation1/2 further down
        /// are separate storage, as with the Exported pairs.
        /// </summary>
        public decimal? ReturnedPreviousMineralisation1 { get; set; }
        public decimal? ReturnedPreviousMineralisation2 { get; set; }
        public string SeasonKind { get; set; }
        public decimal? SeedFixedNeeds { get; set; }
        public decimal? SoilAdjustmentCoeff { get; set; }
        public decimal? SoilRemainsAfterHarvestHorizon1 { get; set; }
        public decimal? SoilRemainsAfterHarvestHorizon2 { get; set; }
        public decimal? SoilRemainsAfterHarvestHorizon3 { get; set; }
        public decimal? SoilTextureCode { get; set; }
        public string SoilTextureKind { get; set; }
        public decimal? SWBalanceSheet { get; set; }
        /// <summary>
        /// SWRemainsKind and SoilTextureCode are decimal? even though SoilTextureKind is a string,
        /// so each takes numeric values and the class doesn't link one to the other.
        /// </summary>
        public decimal? SWRemainsKind { get; set; }
        public decimal? TemporaryMeadowAppCoeffUse { get; set; }
        public decimal? TimeCoeffHumusMineralisation { get; set; }
        public decimal? TimeCropCoeff { get; set; }
        public decimal? UndersownCropCNRatio { get; set; }
        public decimal? UndersownCropCoeffK1 { get; set; }
        public decimal? UndersownCropEffect { get; set; }
        public decimal? UndersownCropEffectWinterBalance { get; set; }
        public decimal? UndersownCropFreq10YearsFact { get; set; }
        public string UndersownCropKind { get; set; }
        public decimal? VolatilizationCoeff { get; set; }
        public decimal? AutumnLeachingMineralisation { get; set; }
        public decimal? CanolaSoilSupplies1 { get; set; }
        public decimal? CanolaSoilSupplies2 { get; set; }
        public decimal? DefaultUsefulTank { get; set; }
        public decimal? ETR_08 { get; set; }
        public decimal? ETR_09 { get; set; }
        public decimal? ETR_1001 { get; set; }
        public decimal? ExportedPrevMineralisation1 { get; set; }
        public decimal? ExportedPrevMineralisation2 { get; set; }
        public decimal? FertilizerEquivCoeffInjected { get; set; }
        public decimal? FertilizerEquivCoeffNoInjected { get; set; }
        public decimal? FertilizerEquivCoeffNoInjectedBret { get; set; }
        public decimal? FertilizerEquivCoeffRemains { get; set; }
        public decimal? GrainMaizeSoilSupplies1 { get; set; }
        public decimal? GrainMaizeSoilSupplies2 { get; set; }
        public decimal? GrainMaizeSoilSupplies3 { get; set; }
        public decimal? GrainMaizeSoilSupplies4 { get; set; }
        public decimal? GrainMaizeSoilSupplies5 { get; set; }
        public decimal? GrainMaizeSoilSupplies6 { get; set; }
        public decimal? LorraineAppCoeffUse { get; set; }
        public decimal? MeadowDestrRemainsComplement { get; set; }
        public decimal? MineralisationCoeffBySoilKind { get; set; }
        public decimal? NAbsorbedPartByCanolaRegrowth { get; set; }
        public decimal? NAbsorbedPartByMixedPulseCrop { get; set; }
        public decimal? NAbsorbedPartByPulseCrop { get; set; }
        public decimal? PenultimateMeadowDestrEffect { get; set; }
        public decimal? PoitouCharentesAppCoeffUse { get; set; }
        public decimal? PreviousMeadowDestrEffect { get; set; }
        public decimal? PreviousNitrogenBalancePulse { get; set; }
        public decimal? PreviousPCNMineralisation { get; set; }
        public decimal? PreviousSummerMineralisation { get; set; }
        public decimal? PrevUnderCropNRedeliveryCoeff { get; set; }
        public decimal? RaisingDelay { get; set; }
        public decimal? ReturnedPrevMineralisation1 { get; set; }
        public decimal? ReturnedPrevMineralisation2 { get; set; }
        public decimal? RhoneAlpesIntakeFact { get; set; }

        /// <summary>
        /// InclusiveDoseBefIntakeCalc, InclusiveDoseBeforeIntake in the block below and
        /// InclusiveDoseBeforeIntakeCrop near the top are three distinct properties. Assigning one
        /// never updates the others.
        /// </summary>
        public decimal? InclusiveDoseBefIntakeCalc { get; set; }

        #endregion prop

        #region prop IT2 PHY


        /// <summary>
        /// WinterEndingAbsorbDate and WinterEndAbsorbDateHDD form the same kind of date/number pair
        /// as EndingAbsorbDate and EndAbsorbDateHDD, each stored independently.
        /// </summary>
        public DateTime? WinterEndingAbsorbDate { get; set; }
        public decimal? WinterEndAbsorbDateHDD { get; set; }
        public decimal? NAbsorbedSecondary { get; set; }

        public decimal? FertilizerEquivCoeffGBretSecond { get; set; }

        /// <summary>
        /// The only short? member, with a range of -32768 to 32767. An int must be cast to store
        /// here, and in an unchecked context an out-of-range value wraps: (short)40000 gives
        /// -25536.
        /// </summary>
        public short? SoilWaterRegime { get; set; }


        /// <summary>
        /// CaOMin and CaOMax are int? while NeutralizingContent is decimal?. Expressions that mix
        /// them are computed as decimal?, and the class never checks that CaOMin is at most CaOMax.
        /// </summary>
        public int? CaOMin{ get; set; }
        public int? CaOMax{ get; set; }
        public decimal? NeutralizingContent{ get; set; }
        public int? GBRETPreviousEffectSummer { get; set; }
        public int? GBRETPreviousEffectSpring { get; set; }
        /// <summary>
        /// MaxRainThreshold and MinRainThreshold are independent int? values. Assigning Min 300 and
        /// Max 200 is accepted, and a comparison against either returns false while it is null.
        /// </summary>
        public int? MaxRainThreshold { get; set; }
        public int? MinRainThreshold { get; set; }
        /// <summary>
        /// A DateTime? with no time zone handling in the class; whatever Kind the assigned DateTime
        /// carries is kept as it is.
        /// </summary>
        public DateTime? DefaultNBalanceStartingDate { get; set; }
        public decimal? InclusiveDoseBeforeIntake { get; set; }
        /// <summary>
        /// UndersownCropNeeds and UndersownCropRemainsAfterHarvest sit apart from the similarly
        /// named PreviousUndersownCropNeeds and CropRemainsAfterHarvest, and each keeps its own
        /// value.
        /// </summary>
        public decimal? UndersownCropNeeds { get; set; }
        public decimal? UndersownCropRemainsAfterHarvest { get; set; }
        #endregion prop IT2 PHY
	}
}
