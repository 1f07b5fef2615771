/*
 * Collects a large set of named inputs in one object as public auto-properties, all of type
 * FertiEngineDataValue, with no methods, checks or derived values of its own. Each property's
 * initializer gives it a freshly constructed FertiEngineDataValue, so right after construction a
 * reader can touch any property without a null check. A producer either replaces a property
 * through its setter or changes the value object already there. Nothing here orders, links or
 * validates the properties: related ones, such as begin and end dates or numbered series, sit side
 * by side and stay consistent only if whoever fills them keeps them so.
 */
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>
    /// The class is neither sealed nor static and has no base type besides object, so a derived
    /// type can add inputs. Because every property is auto-implemented, a read returns exactly what
    /// was last assigned, with no conversion, defaulting or caching in between.
    /// </summary>
    public class FertiEngineDataIn
    {
        /// <summary>
        /// Property initializers run before this body, so when it is reached every property already
        /// holds its own new FertiEngineDataValue. Code added here can rely on that. With
        /// object-initializer syntax such as new FertiEngineDataIn { Crop = x }, this constructor
        /// runs first and the Crop setter runs afterwards, replacing the default instance that was
        /// just built. Any constructor added later also runs the initializers, either directly or
        /// through a chained this() call, so the non-null starting state does not depend on calling
        /// this one.
        /// </summary>
        public FertiEngineDataIn()
        {
        }

        /// <summary>
        /// The setter is public and takes any value, including null. The non-null default therefore
        /// lasts only until a caller overwrites it, and a null assigned here comes back unchanged
        /// on the next read. Each initializer makes its own constructor call, so the defaults are
        /// created one per property and not shared between PlotDataValue, CropDataValue and the
        /// rest.
        /// </summary>
        public FertiEngineDataValue PlotDataValue { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CropDataValue { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CityDataValue { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// Kind-style properties use the same type as numeric and date properties, so this class
        /// places no limit on which kinds may be stored; it keeps whatever the caller assigns.
        /// </summary>
        public FertiEngineDataValue FertiSupplyKind { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// The three content properties, K2O, P2O5 and CaO, are independent. No range, unit or
        /// total across them is checked here, so values that contradict each other are stored as
        /// given.
        /// </summary>
        public FertiEngineDataValue K2OContentFertilizer { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue P2O5ContentFertilizer { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CaOContentFertilizer { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// ActionId and FertilizerId are plain FertiEngineDataValue properties like the rest, so
        /// this class enforces no uniqueness and no link between them.
        /// </summary>
        public FertiEngineDataValue ActionId { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FertilizerId { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue TotalNitrogenContent { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue GrowthStage { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// Despite the plural name, this property is typed like every other one, as a single
        /// FertiEngineDataValue and not as a collection type.
        /// </summary>
        public FertiEngineDataValue PreviousFertilizerDatas { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue ActionStatus { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// Dates are held in the same value type as everything else, so at this level there is no
        /// DateTime comparison or ordering. For example, ActionStartingDate may be set later than
        /// HarvestingDate without anything here objecting.
        /// </summary>
        public FertiEngineDataValue ActionStartingDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue BRETOrganicIntakeFreq { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue BurryingDelay { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue BurryingMode { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CanolaFreshWeightBegWinter { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CanolaFreshWeightEndWinter { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CanolaNBalanceStartNAbsKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CenterBourgogneSoilCharacteristics { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CerealsNBalanceStartNAbsKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue ClayContent { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CNRatio { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CoarseSilt { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CornFemaleOccupancyCoeffLabel { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue RapeFemaleOccupancyCoeffLabel { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue Crop { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue Department { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue EastSoilCharacteristics { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue EstimatedRemains { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FertiFertilizer { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FertilizerEquivalenceCoeffOtherK { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FertilizerEquivalenceCoeffOtherN { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FertilizerEquivalenceCoeffOtherP { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FertilizerEquivalenceCoeffOtherMg { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FieldOctoberAprilPluvio { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FieldOctoberFebruaryPluvio { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FineSilt { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue HarvestingDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue HasPreviousSulfurIntakes { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue HarvestYear { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue HaulmStrippingDate { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// HDDBeginDate and HDDEndDate are two separate properties; nothing checks that the begin
        /// is before the end. The same holds for the Next, Previous and Penultimate pairs declared
        /// further down.
        /// </summary>
        public FertiEngineDataValue HDDBeginDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue HDDEndDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InclusiveDoseBeforeIntakeOtherK { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InclusiveDoseBeforeIntakeOtherN { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue IsNInclusiveDoseModified { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InclusiveDoseBeforeIntakeOtherP { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InclusiveDoseBeforeIntakeOtherS { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InclusiveDoseBeforeIntakeOtherMG { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InputLittleStoneContent { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// NH4 values exist for Horizon1 and Horizon2 only, while NO3 values run from Horizon1 to
        /// Horizon4. Code that walks horizons therefore cannot treat the two groups as parallel
        /// series of equal length: index 3 exists for NO3 but not for NH4.
        /// </summary>
        public FertiEngineDataValue InputRemainsNH4Horizon1 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InputRemainsNH4Horizon2 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InputRemainsNO3Horizon1 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InputRemainsNO3Horizon2 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InputRemainsNO3Horizon3 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InputRemainsNO3Horizon4 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue IrrigationConcentrationNO3 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue IrrigationConcentrationP2O5 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue IrrigationQuantity { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue IsIrrigated { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// K2O and MgO each have a previous and a penultimate intake, while CaO further down also
        /// has Minus3, Minus4 and Minus5, giving five CaO entries against two for each of the
        /// others. Each is a separate property with no link to the others.
        /// </summary>
        public FertiEngineDataValue K2OPenultimateMineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue K2OPreviousMineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue K2OSoilContent { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MgOPenultimateMineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MgOPreviousMineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CaOPreviousMineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CaOPenultimateMineralIntake { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// CaOMinus3MineralIntake, CaOMinus4MineralIntake and CaOMinus5MineralIntake are set and
        /// read one by one. No array or indexer ties them together, so adding a sixth step means
        /// declaring another property.
        /// </summary>
        public FertiEngineDataValue CaOMinus3MineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CaOMinus4MineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CaOMinus5MineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MgOSoilContent { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue LammasShoot { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue LammasShootStop { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue LinNBalanceStartDevelopment { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue LinNBalanceStartNAbsKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue LivestockUnitDays { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue LivestockUnitFarmingMode { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue LorraineSoilCharacteristics { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MarchCropState { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MassifCentralSoilCharacteristics { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeadowDestrSince10Years { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// The three Use properties and the three UseCode properties just below are six independent
        /// values. Nothing requires Use n to be filled together with UseCode n, so a caller can set
        /// one and leave its partner at its default.
        /// </summary>
        public FertiEngineDataValue MeadowFarmingModeAppCoeffUse1 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeadowFarmingModeAppCoeffUse2 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeadowFarmingModeAppCoeffUse3 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeadowFarmingModeAppCoeffUseCode1 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeadowFarmingModeAppCoeffUseCode2 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeadowFarmingModeAppCoeffUseCode3 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MainMeadowFarmingMode { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeadowOrganicIntakeFreq { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NAbsorbedCanola { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NAbsorbedCereals { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NAbsorbedLin { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NBalanceStartDensity { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NBalanceStartingDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NextHDDBeginDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NextHDDEndDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue STDOrganicIntakeFreq { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NH4Content { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NumberOfTillers { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue ObjectiveYield { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// ObjectiveYieldDistribRate1 to ObjectiveYieldDistribRate3 are stored as given. No sum or
        /// range is computed or checked across them, and none is derived from ObjectiveYield.
        /// </summary>
        public FertiEngineDataValue ObjectiveYieldDistribRate1 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue ObjectiveYieldDistribRate2 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue ObjectiveYieldDistribRate3 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue OrganicMatter { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue OrganicSupply { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue P2O5AnalysisKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue P2O5PenultimateMineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue P2O5PreviousMineralIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue P2O5SoilContent { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeadowAge { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimateCrop { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimateDestructionDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimateHarvestYear { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimateHDDBeginDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimateHDDEndDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimateMeadowKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimatePastureAge { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// GBRET-prefixed properties sit next to unprefixed ones with matching names, for example
        /// GBRETPenultimatePastureAge beside PenultimatePastureAge. They are separate properties:
        /// setting one never updates the other, so a caller that fills only one leaves the other at
        /// its fresh default.
        /// </summary>
        public FertiEngineDataValue GBRETPenultimatePastureAge { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimateResidues { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimateYield { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultimateYieldResidues { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PenultMeadowFarmingMode { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue GBRETPenultMeadowFarmingMode { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousClimaticConditions { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousCrop { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousDestructionDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousDoseAfterIntake { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousHarvestYear { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousHDDBeginDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousHDDEndDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousMeadowKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousPastureAge { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue GBRETPreviousPastureAge { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousResidues { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousYield { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousYieldResidues { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PrevMeadowFarmingMode { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// PreviousYearsMeadowFarmingMode is a separate property from PrevMeadowFarmingMode just
        /// above; assigning one leaves the other untouched.
        /// </summary>
        public FertiEngineDataValue PreviousYearsMeadowFarmingMode { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue GBRETPrevMeadowFarmingMode { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PulseCropRate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue GBRETPulseCropRate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeslinPulse { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue RegionLevel1 { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue RemainsDataSourceKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue ResiduesBurrying10YearsFreq { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue SoilDepth { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue SoilKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue SowingDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue SupplyUnitKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue Surface { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue TotalCaCO3Content { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue TotalCarbon { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue UndersownCrop { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue UndersownCrop10YearsFreq { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue UndersownCropDestructionDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue UndersownCropGrowthLevel { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue Variety { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// WinterPluviometry, like FieldOctoberAprilPluvio and FieldOctoberFebruaryPluvio earlier,
        /// is stored directly. It is not computed from the monthly rainfall properties declared
        /// further down, so the two can disagree.
        /// </summary>
        public FertiEngineDataValue WinterPluviometry { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue WorkedSurface { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CropSystem { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue GBRETCropSystem { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousIrrigationIntakes { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CEC { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue H2OpH { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FieldKind { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousMineralizedNitrogen { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousUndersownCrop { get; set; } = new FertiEngineDataValue();
        
        public FertiEngineDataValue PrevUndersownCropDestructDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousUndersownCropGrowthLevel { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PrevNBalanceStartingDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue RaisingDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue UsefulTank { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue AssociatedPulse { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue VarietyOutlet { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PreviousRemainsAfterWinter { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// The monthly series uses two naming forms: August through March end in PluvioField, while
        /// April through July begin with Pluvio. Code that builds names by month, for example
        /// through reflection, has to handle both forms.
        /// </summary>
        public FertiEngineDataValue AugustPluvioField { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue SeptemberPluvioField { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue OctoberPluvioField { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NovemberPluvioField { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue DecemberPluvioField { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue JanuaryPluvioField { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue FebruaryPluvioField { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MarchPluvioField { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PluvioApril { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PluvioMay { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PluvioJune { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PluvioJuly { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// PluvioYear is an input in its own right, not a sum of the monthly properties above. If
        /// August to July are each set to 10, PluvioYear still holds whatever was assigned to it,
        /// or its fresh default.
        /// </summary>
        public FertiEngineDataValue PluvioYear { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// SamplingDepth, SoilDepth and LimingDepth are three separate depth inputs; none is
        /// defaulted from another.
        /// </summary>
        public FertiEngineDataValue SamplingDepth { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue NextCrop { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue PostNextCrop { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// FineSand and CoarseSand complete a group of texture inputs spread through the class with
        /// FineSilt, CoarseSilt and ClayContent. Nothing computes or checks a total across these
        /// five properties.
        /// </summary>
        public FertiEngineDataValue FineSand { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue CoarseSand { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue InclusiveDoseBeforeIntakeOtherCa { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue LimingDepth { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// Minus4HarvestYear and Minus5HarvestYear are declared here while
        /// AntePenultimateHarvestYear comes later. Declaration order carries no meaning for
        /// auto-properties, and reflection APIs such as Type.GetProperties do not promise to return
        /// them in source order.
        /// </summary>
        public FertiEngineDataValue Minus4HarvestYear { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue Minus5HarvestYear { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue GBRETPenultimateOrgIntakeSystem { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MinValueDose { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MeadowNBalanceStartDevelopment { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// Yes-or-no inputs such as IsDrained, IsIrrigated, IsIrrigatedPrevious and
        /// HasVegetableRotation are typed FertiEngineDataValue, not bool. The compiler therefore
        /// gives no bool checking, and their meaning depends on what is stored in the value object.
        /// </summary>
        public FertiEngineDataValue IsDrained { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue SoilAnalysisDate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue MainPlotCrop { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue AntePenultimateHarvestYear { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue GBRETUndersownCropPulseCropRate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue GBRETSecondaryCropPulseCropRate { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue HasVegetableRotation { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue IsIrrigatedPrevious { get; set; } = new FertiEngineDataValue();

        public FertiEngineDataValue RemainsBegWinter { get; set; } = new FertiEngineDataValue();

        /// <summary>
        /// A property added to this class should keep the same initializer pattern. Without = new
        /// FertiEngineDataValue() it would start out null, unlike every other property here, and a
        /// reader that reads properties without a null check would fail on it.
        /// </summary>
        public FertiEngineDataValue GBRETUndersownCropKind { get; set; } = new FertiEngineDataValue();

    }
}
