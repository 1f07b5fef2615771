/*
 * Prepares a FertiPlot's description for nitrogen fertilization entry by resetting many fields and
 * refilling them from the current plot's crop, the lookup crop or the previous ferti plot,
 * depending on the main formula code. GetData comes first: it loads per-plot undersown-crop dates
 * and per-crop non-absorption delays into instance dictionaries that the later calls read.
 * Execute(plot, params) runs CommonInit and then the nitrogen init, in which the undersown crop is
 * handled before the main crop and each step clears its own fields before filling the cases it
 * matches. The overload taking an engine sets the N balance starting date and rape-related values
 * from engine data. ResetInvalidateDates clears dates that fall outside the campaign or before
 * absorption can end. Errors from the helper lookups are merged into a BusinessResult kept on the
 * instance, which each Execute replaces and returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.InitFerti
{
    /// <summary>
    /// Service class for initializing a crop fertilization data
    /// </summary>
    public class InitFertiCrop
    {
        #region Fields

        /// <summary>
        /// Collects the errors of every helper lookup made during one Execute. Each Execute
        /// replaces it, so results do not carry over from one call to the next.
        /// </summary>
        private BusinessResult _currentBr;
        /// <summary>
        /// Reads the default ids of list data such as variety outlet, health status, tiller count
        /// and the occupancy-rate labels. Every constructor requires it.
        /// </summary>
        private readonly FertiListDataHelperService _fertiListDataHelperService;
        /// <summary>
        /// Null when one of the shorter constructors is used. Only the CAUPrairie steps (pasture
        /// age and lammas shoot stop) call it, so an instance built without it must not initialize
        /// plots with that formula.
        /// </summary>
        private readonly FertiGroupDataHelperService _fertiGroupDataHelperService;
        /// <summary>
        /// Null with the one-argument constructor. Only the cereal ArbitratorSource branch of
        /// InitDefaultDataNBalanceStartAbs uses it.
        /// </summary>
        private readonly FertiInitHelperService _fertiInitHelperService;
        /// <summary>
        /// Default undersown-crop sowing dates keyed by plot id, filled by GetData.
        /// InitForNToUndersownCrop reads it only when the undersown plot has no date of its own.
        /// </summary>
        private Dictionary<Guid, DateTime?> _undersownCropSowingDates;
        /// <summary>
        /// Default undersown-crop destruction dates keyed by plot id, filled by GetData and read
        /// the same way as the sowing dates.
        /// </summary>
        private Dictionary<Guid, DateTime?> _undersownCropDestructionDates;
        /// <summary>
        /// Non-absorption delays in days keyed by crop id, filled by GetData. ResetInvalidateDates
        /// adds them to the N balance starting date.
        /// </summary>
        private Dictionary<Guid, decimal?> _nonAbsorbDelays;

        //Default values
        private static readonly decimal _defaultNAbsorbedCanola = 26;
        /// <summary>
        /// Written to NBalanceStartDensity when the cereal absorption kind is ArbitratorSource.
        /// </summary>
        private static readonly decimal _defaultCerealsNBalanceStartDensity = 250;
        /// <summary>
        /// Equals exactly 0.71 in decimal. TheoricYield is ObjectiveYield divided by it, so an
        /// objective yield of 71 gives 100.
        /// </summary>
        private static readonly decimal _cornFemalesLoadFactor = Decimal.Divide(71, 100);
        /// <summary>
        /// Equals exactly 0.75. An objective yield of 60 gives a TheoricYield of 80, and 75 gives
        /// 100.
        /// </summary>
        private static readonly decimal _rapeFemalesLoadFactor = Decimal.Divide(75, 100);

        #endregion

        #region Constructors

        #region Public

        /// <summary>
        /// Instantiate a <see cref="InitFertiCrop"/> instance
        /// </summary>
        /// <param name="fertiListDataHelperService">Fertilizing lists helper</param>
        /// <param name="fertiGroupDataHelperService">Fertilizing group lists helper</param>
        /// <param name="fertiInitHelperService">Fertilizing initialization helper</param>
        public InitFertiCrop(FertiListDataHelperService fertiListDataHelperService,
            FertiGroupDataHelperService fertiGroupDataHelperService,
            FertiInitHelperService fertiInitHelperService)
        {
            // The services are stored as given, with no null check. A null helper only fails
            // later, when a step that uses it is reached.
            _fertiListDataHelperService = fertiListDataHelperService;
            // The init helper may be null here; see the field comment for the one path that needs
            // it.
            _fertiInitHelperService = fertiInitHelperService;
            // The group helper may be null here; see the field comment for the CAUPrairie paths
            // that need it.
            _fertiGroupDataHelperService = fertiGroupDataHelperService;
            // Gives the public helpers a result object before any Execute runs. Execute replaces
            // it anyway.
            _currentBr = new BusinessResult();
        }

        /// <summary>
        /// Instantiate a <see cref="InitFertiCrop"/> instance
        /// </summary>
        /// <param name="fertiListDataHelperService">Fertilizing lists helper</param>
        /// <param name="fertiInitHelperService">Fertilizing initialization helper</param>
        public InitFertiCrop(FertiListDataHelperService fertiListDataHelperService,
            FertiInitHelperService fertiInitHelperService)
            : this(fertiListDataHelperService, null, fertiInitHelperService)
        { }

        /// <summary>
        /// Instantiate a <see cref="InitFertiCrop"/> instance
        /// </summary>
        /// <param name="fertiListDataHelperService">Fertilizing lists helper</param>
        public InitFertiCrop(FertiListDataHelperService fertiListDataHelperService)
            : this(fertiListDataHelperService, null, null)
        { }

        #endregion

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Récupère les données nécessaires à l'intialisation du fertiplot
        /// </summary>
        /// <param name="plotIds">Liste des identifiant des plots</param>
        /// <param name="cropIds">Liste des identifiant des cultures</param>
        public BusinessResult GetData(List<Guid> plotIds, List<Guid> cropIds)
        {
            // The dictionaries are stored on the instance and reused by every later Execute and
            // ResetInvalidateDates call. A null or empty id list leaves the matching dictionaries
            // unchanged. Each later load runs only if the loads before it did not fail.
            var br = new BusinessResult();
            // A null or empty plot list skips both date loads, and the matching dictionaries keep
            // whatever they held before.
            if (EnumerableHelper.IsNotNullOrEmpty(plotIds))
                _undersownCropSowingDates = FertiDalService.GetDefaultData<DateTime?>("UndersownCropSowingDate", plotIds, br);
            // Stops after a failed first load, so a failed query is not followed by a second one
            // against the same result.
            if (br.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(plotIds))
                _undersownCropDestructionDates = FertiDalService.GetDefaultData<DateTime?>("UndersownCropDestructionDate", plotIds, br);
            // The delays are keyed by crop id rather than plot id. The list is passed as a copy
            // built by ToList.
            if (br.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(cropIds))
                _nonAbsorbDelays = FertiDalService.GetDefaultData<Decimal?>("NonAbsorbDelay", cropIds.ToList(), br);
            // The caller must check this result. A failure leaves some dictionaries unloaded or
            // stale, and the undersown init reads them without a null check.
            return br;
        }

        /// <summary>
        /// Initialisation des elements pour la saisie d'une parcelle en mode Fertilisation detaillée
        /// </summary>
        /// <param name="fertiPlot">Fertiplot containing extension attribute datas</param>
        /// <param name="initFertiPlotParams">Parameters for initializing the ferti plot</param>
        /// <returns>le résultat du metier</returns>
        public BusinessResult Execute(FertiPlot fertiPlot,
            InitFertiPlotParams initFertiPlotParams)
        {
            // CommonInit is always called with ElementToInit = ElementToInit.All & Service level = LiteWs | Expert
            _currentBr = new BusinessResult();
            // The order matters. CommonInit sets CropId and ObjectiveYield, and InitForN then
            // compares CropId with the plot's crop and divides ObjectiveYield to get TheoricYield.
            CommonInit(fertiPlot, initFertiPlotParams);
            // Does nothing unless the N flag is among the elements to initialize.
            InitForN(fertiPlot, initFertiPlotParams);

            // Holds every error merged or reported by the lookups made during CommonInit and
            // InitForN.
            return _currentBr;
        }

        /// <summary>
        /// Initialisation des elements pour la saisie d'une parcelle (apport en N) en mode Fertilisation detaillée
        /// </summary>
        /// <param name="fertiPlot">Fertiplot containing extension attribute datas</param>
        /// <param name="initFertiPlotParams">Parameters for initializing the ferti plot</param>
        /// <param name="fertiEngine">The engine of the relative element</param>
        /// <returns>le résultat du metier</returns>
        public BusinessResult Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams,
            FertiEngineBase fertiEngine)
        {
            // This overload skips CommonInit, so it relies on the crop, yield and sowing date
            // already being on the description.
            _currentBr = new BusinessResult();
            // Uses the engine overload, which returns at once unless the engine's element is N.
            InitForN(fertiPlot, initFertiPlotParams, fertiEngine);

            // Holds any lookup errors from the canola defaults step. Engine calls report through
            // the engine data, not through this result.
            return _currentBr;
        }

        #region CommonInit

        /// <summary>
        /// Initializes informations which are common to fertilizing level WS and EXPERT and to elements to initialize N or ALL
        /// </summary>
        /// <param name="fertiPlot">Fertiplot containing extension attribute datas</param>
        /// <param name="initParams">Parameters for initializing the ferti plot</param>
        private static void CommonInit(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // The outer test accepts an N request or a service level exactly equal to WS. The
            // inner test uses HasFlag, so a combined level such as WS|Expert with N requested
            // still copies the crop ids.
            if (initParams.ElementsToInitialize.HasFlag(FertiElements.N) || initParams.ServiceLevel == ServiceLevel.WS)
            {
                // Copies the crop, variety and islet from the plot's crop only when a plot is
                // given and the level includes WS. Expert-only calls keep the ids already on the
                // description.
                if (initParams.Plot != null && initParams.ServiceLevel.HasFlag(ServiceLevel.WS))
                {
                    fertiPlot.FertiPlotDescription.CropId = initParams.Plot.PlotCrop.CropId;
                    fertiPlot.FertiPlotDescription.PlotCropId = initParams.Plot.PlotCrop.CropId; // Crop id is same as plot crop id
                    fertiPlot.FertiPlotDescription.VarietyId = initParams.Plot.PlotCrop.VarietyId;
                    fertiPlot.FertiPlotDescription.IsletId = initParams.Plot.PlotDescription.IsletId;
                }

                // The yield source follows the crop. If the description's crop matches the plot's
                // crop, the plot's objective yield is used; otherwise the lookup crop's is used.
                // With neither a plot nor a lookup crop, yield and unit are left unchanged.
                if (initParams.Plot != null && fertiPlot.FertiPlotDescription.CropId.IsEqual(initParams.Plot.PlotCrop.CropId))
                {
                    fertiPlot.FertiPlotDescription.ObjectiveYield = initParams.Plot.PlotCrop.ObjectiveYield;
                    fertiPlot.FertiPlotDescription.YieldUnitId = initParams.Plot.PlotCrop.YieldUnitId;
                }
                else if (initParams.MainLookupCrop != null)
                {
                    fertiPlot.FertiPlotDescription.ObjectiveYield = initParams.MainLookupCrop.ObjectiveYield;
                    fertiPlot.FertiPlotDescription.YieldUnitId = initParams.MainLookupCrop.YieldUnitId;
                }


                // Cleared first, so a plot without a next undersown plot ends with nulls rather
                // than values from an earlier run.
                fertiPlot.FertiPlotDescription.NextUndersownCropId = null;
                fertiPlot.FertiPlotDescription.NextUndersownCropSowingDate = null;

                // The next undersown crop and its sowing date are taken as they are, with no check
                // against the harvest year.
                if (initParams.NextUndersownPlot != null)
                {
                    fertiPlot.FertiPlotDescription.NextUndersownCropId =
                        initParams.NextUndersownPlot.PlotCrop.CropId;
                    fertiPlot.FertiPlotDescription.NextUndersownCropSowingDate =
                        initParams.NextUndersownPlot.PlotCrop.SowingDate;
                }
            }
        }

        #endregion

        #region InitForN

        /// <summary>
        /// Runs the full nitrogen initialization for the first Execute overload. Most blocks clear
        /// their fields and then set values only for matching formula or crop codes, so a field not
        /// listed for a formula stays null.
        /// </summary>
        private void InitForN(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // Returns before any reset, so the description is left exactly as it was when N is not
            // requested.
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.N))
                return;

            // CA-2239: Init des culture sous semée doit se faire AVANT l'init de la culture pricipale. En effet, lors de l'initialisation des cultures principale on acceède à la GD des culture sous semée.
            InitForNToUndersownCrop(fertiPlot, initParams);

            // The main formula code must already be on FertiPlotNResult. Every formula-specific
            // step below branches on it.
            string formulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            #region VarietyOutlet

            // RAZ
            InitVarietyOutlet(fertiPlot, formulaCode, _currentBr);

            #endregion

            #region Residues

            // RAZ
            fertiPlot.FertiPlotDescription.ResiduesId = default(int?);
            #endregion

            #region CA-2364 : Initialisation des variables des Balance Azotee spécifique aux colza/Lin

            // Clears the N-balance start values. The formula-specific blocks further down set only
            // those relevant to the current crop.
            fertiPlot.FertiPlotDescription.NumberOfTillersId = default(Guid?);
            fertiPlot.FertiPlotDescription.NBalanceStartDensity = default(decimal?);
            fertiPlot.FertiPlotDescription.NAbsorbedCanola = default(decimal?);
            fertiPlot.FertiPlotDescription.NAbsorbedLin = default(decimal?);
            fertiPlot.FertiPlotDescription.RaisingDate = default(DateTime?);
            fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId = default(int?);

            // MA : Pas de défault pour les types d'absorption d'azoteCerealsNAbsKind, CanolaNAbsKind, linNAbsKind
            fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind = FertiDataSourceKind.NoSource;
            // All three absorption kinds start at NoSource. InitDefaultDataNBalanceStartAbs then
            // fills the fields for whichever single kind a later block sets.
            fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind = FertiDataSourceKind.NoSource;
            fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind = FertiDataSourceKind.NoSource;

            fertiPlot.FertiPlotDescription.HaulmStrippingDate = default(DateTime?);
            fertiPlot.FertiPlotDescription.NAbsorbedCereals = default(decimal?);
            fertiPlot.FertiPlotDescription.CanolaFreshWeightBegWinter = default(decimal?);
            fertiPlot.FertiPlotDescription.CanolaFreshWeightEndWinter = default(decimal?);

            // Set to 0 rather than null, unlike the nullable fields around it.
            fertiPlot.FertiPlotDescription.IsFrostRivenPulseCropAssociated = 0;
            fertiPlot.FertiPlotDescription.IsWheatOnWheat = default(short?);


            #endregion

            #region HealthStatus

            // Only CAUCAPSW gets the default health status. Every other formula gets Guid.Empty
            // and also loses its March crop state.
            if (string.Equals(formulaCode, FertiMainFormulaCode.F_X_CAUCAPSW, StringComparison.Ordinal))
            {
                fertiPlot.FertiPlotDescription.HealthStatusId =
                    _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.HealthStatus, _currentBr);
            }
            else
            {
                fertiPlot.FertiPlotDescription.HealthStatusId = Guid.Empty;
                fertiPlot.FertiPlotDescription.MarchCropStateId = null;
            }

            #endregion

            // Each of these steps clears its own fields before filling them, so their order only
            // matters where noted. The sowing and harvesting step reads the CropId written by
            // CommonInit.
            InitSowingAndHarvestingDate(fertiPlot, initParams);
            // Must run before InitLammasShootStopGpId, which adds a default only when no stop id
            // was carried over from the previous plot.
            InitForNToCAUPrairie(fertiPlot, initParams);
            // These carry-over steps copy a value only when the previous ferti plot used the same
            // formula family.
            InitGBRETPulseCropRateId(fertiPlot, initParams);
            InitGBRETSecondaryCropPulseCropRateId(fertiPlot, initParams);
            // Fills the meadow start development id only for the GBRET_DEROBEE formula.
            InitMeadowNBalanceStartDevelopmentId(fertiPlot);
            InitMainMeadowFarmingModeId(fertiPlot, initParams);
            InitMeslinPulseId(fertiPlot, initParams);
            // Sets the dose and rotation flags for GBRET_FORFAITAIRE and resets them for every
            // other formula.
            InitGBRETForfaitaireDatas(fertiPlot);

            #region NBalanceStartDevelopmentId federateur N Colza CA-2164

            // For NF and GBRET_GC, the lookup crop code selects at most one absorption kind:
            // canola takes DefaultCropGD and development level 4, while cereal and lin take
            // ArbitratorSource. MainLookupCrop must be non-null here.
            if (formulaCode == FertiMainFormulaCode.F_X_NF
                || formulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
            {
                // CA-2443 : GBRET : le stade de développement n'est pas à 'fin tallage'
                if (FertiDataCode.WinterCanolaCodes.Contains(initParams.MainLookupCrop.FertiCropCode))
                {
                    // récupérer l'id
                    fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId =
                        Convert.ToInt32(FertiNBalanceStartDevelopmentLevel.LoopDevLevel4.StringValueOf(),
                            CultureInfo.InvariantCulture);

                    // récupérer le type d'absorption d'azote : Canola
                    fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind =
                        FertiDataSourceKind.DefaultCropGD;
                }
                    
                else if (FertiDataCode.WinterCerealCodes.Contains(initParams.MainLookupCrop.FertiCropCode))
                {
                    // récupérer le type d'absorption d'azote : Cereal
                    fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind =
                        FertiDataSourceKind.ArbitratorSource;
                }
                else if (FertiDataCode.WinterLinCodes.Contains(initParams.MainLookupCrop.FertiCropCode))
                {
                    // récupérer le type d'absorption d'azote : Lin
                    fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind =
                        FertiDataSourceKind.ArbitratorSource;
                }

                // Also runs when the crop matches none of the three lists. All kinds are then
                // NoSource, and the final branch clears every absorption field.
                InitDefaultDataNBalanceStartAbs(fertiPlot, _currentBr);
                // Leaves this rate null for NF and GBRET_GC, whatever the earlier steps set.
                fertiPlot.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId = default(Guid?);
            }

            #endregion

            #region Residues

            // Runs after the residues reset above. For unmanaged crop codes, ResiduesId therefore
            // stays null.
            InitResiduesId(fertiPlot, initParams);

            #endregion

            #region LammasShootStopGpId

            // Runs after the CAUPrairie copy from the previous plot, so a carried-over stop id is
            // kept.
            InitLammasShootStopGpId(fertiPlot, initParams);

            #endregion

            #region NBalanceStartDevelopment

            // Same selection as the NF block, but without a lin branch. For LOR, a lin crop
            // therefore ends with every kind at NoSource.
            if (formulaCode == FertiMainFormulaCode.F_X_LOR)
            {
                // récupérer le type d'absorption d'azote : Colza
                if (FertiDataCode.WinterCanolaCodes.Contains(initParams.MainLookupCrop.FertiCropCode))
                {
                    // récupérer l'id
                    fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId =
                        Convert.ToInt32(FertiNBalanceStartDevelopmentLevel.LoopDevLevel4.StringValueOf(),
                            CultureInfo.InvariantCulture);

                    // récupérer le type d'absorption d'azote : Canola
                    fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind =
                        FertiDataSourceKind.DefaultCropGD;
                }
                else if (FertiDataCode.WinterCerealCodes.Contains(initParams.MainLookupCrop.FertiCropCode))
                {
                    // récupérer le type d'absorption d'azote : Cereal
                    fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind =
                        FertiDataSourceKind.ArbitratorSource;
                }

                InitDefaultDataNBalanceStartAbs(fertiPlot, _currentBr);
            }

            #endregion

            #region femaleOccupancyRateLabel + Theorical Yield

            // Uses the ObjectiveYield set in CommonInit to derive TheoricYield for hybrid corn or
            // rape.
            InitializeFemaleOccupancyCoeffLabel(fertiPlot, formulaCode, initParams.MainLookupCrop.FertiCropCode, _currentBr);

            #endregion

            // Resets grape stalks and residue yield, then refills them from the plot or the lookup
            // crop unless the crop code is unmanaged.
            InitResidueYieldAndExportedGrapeStalks(fertiPlot, initParams);
        }
        #endregion

        /// <summary>
        /// Null for every formula except GBRET_DEROBEE, which gets the list's default id and
        /// records any error in the current result.
        /// </summary>
        private void InitMeadowNBalanceStartDevelopmentId(FertiPlot fertiPlot)
        {
            fertiPlot.FertiPlotDescription.MeadowNBalanceStartDevelopmentId = null;
            if (string.Equals(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                    FertiMainFormulaCode.F_X_GBRET_DEROBEE, StringComparison.Ordinal))
            {
                fertiPlot.FertiPlotDescription.MeadowNBalanceStartDevelopmentId =
                    _fertiListDataHelperService.GetFertiListDataDefaultId(
                        FertiListDataKind.MeadowNBalanceStartDevelopment, _currentBr);
            }
        }

        /// <summary>
        /// Copies the previous pulse-crop rate only when both the current and the previous ferti
        /// plot use GBRET_PRAIRIE. Otherwise the rate is null.
        /// </summary>
        private static void InitGBRETPulseCropRateId(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            fertiPlot.FertiPlotDescription.GBRETPulseCropRateId = null;
            if (string.Equals(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                    FertiMainFormulaCode.F_X_GBRET_PRAIRIE, StringComparison.Ordinal) &&
                initParams.PreviousFertiPlot != null &&
                string.Equals(
                    initParams.PreviousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                    FertiMainFormulaCode.F_X_GBRET_PRAIRIE, StringComparison.Ordinal))
            {
                fertiPlot.FertiPlotDescription.GBRETPulseCropRateId =
                    initParams.PreviousFertiPlot.FertiPlotDescription.GBRETPulseCropRateId;
            }
        }

        /// <summary>
        /// Same carry-over rule as the PRAIRIE rate, applied to the secondary-crop rate with
        /// GBRET_DEROBEE on both plots.
        /// </summary>
        private static void InitGBRETSecondaryCropPulseCropRateId(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            fertiPlot.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId = null;
            if (string.Equals(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                    FertiMainFormulaCode.F_X_GBRET_DEROBEE, StringComparison.Ordinal) &&
                initParams.PreviousFertiPlot != null &&
                string.Equals(
                    initParams.PreviousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                    FertiMainFormulaCode.F_X_GBRET_DEROBEE, StringComparison.Ordinal))
            {
                fertiPlot.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId =
                    initParams.PreviousFertiPlot.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId;
            }
        }

        /// <summary>
        /// Internal, so it can also be called without the rest of the nitrogen init.
        /// </summary>
        internal static void InitGBRETForfaitaireDatas(FertiPlot fertiPlot)
        {
            if (string.Equals(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                    FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE, StringComparison.Ordinal))
            {
                // GBRET_FORFAITAIRE gets 0 rather than null for the dose flag, and has a vegetable
                // rotation.
                fertiPlot.FertiPlotDescription.UseMinValueDose = 0;
                fertiPlot.FertiPlotDescription.HasVegetableRotation = true;
                return;
            }

            // Any other formula gets a null dose flag and no vegetable rotation.
            fertiPlot.FertiPlotDescription.UseMinValueDose = null;
            fertiPlot.FertiPlotDescription.HasVegetableRotation = false;
        }

        #region InitForNToCAUPrairie

        /// <summary>
        /// Clears every meadow field for all formulas. Only CAUPrairie refills them, from the
        /// previous plot and the pasture-age default.
        /// </summary>
        internal void InitForNToCAUPrairie(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // RAZ
            fertiPlot.FertiPlotDescription.PulseCropRateId = null;
            fertiPlot.FertiPlotDescription.LammasShootId = null;
            fertiPlot.FertiPlotDescription.LammasShootStopGpId = null;
            fertiPlot.FertiPlotDescription.PastureAgeGpId = null;
            fertiPlot.FertiPlotDescription.MeadowFarmingModes = null;
            fertiPlot.FertiPlotDescription.LivestockUnitDaysFarmingMode = null;
            fertiPlot.FertiPlotDescription.LivestockUnitFarmingMode = null;
            fertiPlot.FertiPlotDescription.MeadowDaysFarmingMode = null;

            // Only the CAUPrairie formula goes further.
            if (string.Equals(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode, FertiMainFormulaCode.F_X_CAUPrairie, StringComparison.Ordinal))
            {
                // Without a previous ferti plot, nothing is copied and only the pasture age and an
                // empty collection are set.
                if (initParams.PreviousFertiPlot != null)
                {
                    InitForNToCAUPrairieWithPreviousFertiPlot(fertiPlot, initParams);
                }


                // Must run after the copy step. Its HasValue test sees the null written by the
                // reset above.
                InitPastureAgeGpId(fertiPlot, initParams);

                // Guarantees CAUPrairie a non-null collection, even when the copy step set it to
                // null or there was no previous plot.
                if (fertiPlot.FertiPlotDescription.MeadowFarmingModes == null)
                {
                    // GBRET/CAU Prairie #CA-2132
                    fertiPlot.FertiPlotDescription.MeadowFarmingModes = new MeadowFarmingModeCollection();
                }
            }
        }

        /// <summary>
        /// Copies the pulse rate and lammas shoot ids from the previous plot unconditionally. The
        /// farming modes and livestock values are copied only when the previous plot's yield and
        /// mode rates pass the checks.
        /// </summary>
        private void InitForNToCAUPrairieWithPreviousFertiPlot(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // Needs a non-null PreviousFertiPlot; the only caller checks this.
            fertiPlot.FertiPlotDescription.PulseCropRateId =
                initParams.PreviousFertiPlot.FertiPlotDescription.PulseCropRateId;

            // Bilan azoté forfaitaire - prairie #CA-2131
            fertiPlot.FertiPlotDescription.LammasShootId =
                initParams.PreviousFertiPlot.FertiPlotDescription.LammasShootId;
            fertiPlot.FertiPlotDescription.LammasShootStopGpId =
                initParams.PreviousFertiPlot.FertiPlotDescription.LammasShootStopGpId;


            // GBRET/CAU Prairie #CA-2132
            if (initParams.PreviousFertiPlot.FertiPlotDescription.ObjectiveYield != null &&
                initParams.PreviousFertiPlot.FertiPlotDescription.ObjectiveYield > 0 &&
                CheckMeadowFarmingModeRate(initParams.PreviousFertiPlot.FertiPlotDescription))
            {
                // Reached only when the previous objective yield is above 0 and its mode rates are
                // absent or sum to 100. The three positions 1, 2 and 3 are read separately, and
                // any of them may be null.
                var myFirstFarmingModePrevious =
                    FertilizingRule.GetMeadowFarmingMode(
                        initParams.PreviousFertiPlot.FertiPlotDescription.MeadowFarmingModes, 1);
                var mySecondFarmingModePrevious =
                    FertilizingRule.GetMeadowFarmingMode(
                        initParams.PreviousFertiPlot.FertiPlotDescription.MeadowFarmingModes, 2);
                var myThirdFarmingModePrevious =
                    FertilizingRule.GetMeadowFarmingMode(
                        initParams.PreviousFertiPlot.FertiPlotDescription.MeadowFarmingModes, 3);

                // When the current plot has no yield or a yield of 0, the yield rates are cleared
                // on the mode objects read from the previous plot. The collection built below then
                // carries null rates while keeping the app-coefficient ids.
                if (fertiPlot.FertiPlotDescription.ObjectiveYield == null ||
                     fertiPlot.FertiPlotDescription.ObjectiveYield == 0)
                {
                    if (myFirstFarmingModePrevious != null)
                    {
                        myFirstFarmingModePrevious.MeadowFarmingModeYieldRate = null;
                    }

                    if (mySecondFarmingModePrevious != null)
                    {
                        mySecondFarmingModePrevious.MeadowFarmingModeYieldRate = null;
                    }

                    if (myThirdFarmingModePrevious != null)
                    {
                        myThirdFarmingModePrevious.MeadowFarmingModeYieldRate = null;
                    }
                }


                // Always builds exactly three modes. A position missing from the previous plot
                // becomes a mode with a null id and a null rate, thanks to the null-conditional
                // reads.
                fertiPlot.FertiPlotDescription.MeadowFarmingModes =
                    new MeadowFarmingModeCollection
                    {
                        new MeadowFarmingMode
                        {
                            MeadowFarmingModeAppCoeffUseId =
                                myFirstFarmingModePrevious?.MeadowFarmingModeAppCoeffUseId,
                            MeadowFarmingModeYieldRate = myFirstFarmingModePrevious?.MeadowFarmingModeYieldRate
                        },
                        new MeadowFarmingMode
                        {
                            MeadowFarmingModeAppCoeffUseId =
                                mySecondFarmingModePrevious?.MeadowFarmingModeAppCoeffUseId,
                            MeadowFarmingModeYieldRate = mySecondFarmingModePrevious?.MeadowFarmingModeYieldRate
                        },
                        new MeadowFarmingMode
                        {
                            MeadowFarmingModeAppCoeffUseId =
                                myThirdFarmingModePrevious?.MeadowFarmingModeAppCoeffUseId,
                            MeadowFarmingModeYieldRate = myThirdFarmingModePrevious?.MeadowFarmingModeYieldRate
                        }
                    };

                // Livestock and meadow day counts are copied only together with the modes, under
                // the same yield and rate checks.
                fertiPlot.FertiPlotDescription.LivestockUnitDaysFarmingMode =
                    initParams.PreviousFertiPlot.FertiPlotDescription.LivestockUnitDaysFarmingMode;
                fertiPlot.FertiPlotDescription.LivestockUnitFarmingMode =
                    initParams.PreviousFertiPlot.FertiPlotDescription.LivestockUnitFarmingMode;
                fertiPlot.FertiPlotDescription.MeadowDaysFarmingMode =
                    initParams.PreviousFertiPlot.FertiPlotDescription.MeadowDaysFarmingMode;


                // A first mode with an app-coefficient id lets the rule service initialize the
                // modes and merge its result. Otherwise the collection is dropped, and the caller
                // replaces it with an empty one.
                if (FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, 1)
                        ?.MeadowFarmingModeAppCoeffUseId != null)
                {
                    // Errors from the rule service join the result that Execute returns.
                    _currentBr.Merge(
                        FertiRuleService.InitializeMeadowFarmingModes(fertiPlot));
                }
                else
                {
                    // The caller replaces this null with an empty collection for CAUPrairie.
                    fertiPlot.FertiPlotDescription.MeadowFarmingModes = null;
                }
            }
        }

        /// <summary>
        /// Picks the pasture age group: key "1" when the previous plot's botanical species code is
        /// "ZDU", and the default null key in every other case. Needs the group helper, which the
        /// shorter constructors leave null.
        /// </summary>
        private void InitPastureAgeGpId(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            if (!fertiPlot.FertiPlotDescription.PastureAgeGpId.HasValue &&
                initParams.PreviousPlot != null &&
                initParams.PreviousPlot.PlotCrop.BotanicalSpeciesId.HasValue)
            {
                // Looks up a single species id. A missing entry in the returned dictionary falls
                // through to the null key.
                var botanicalSpeciesCode = FertiDalService.GetBotanicalSpeciesCodes(
                    new List<int>
                        { initParams.PreviousPlot.PlotCrop.BotanicalSpeciesId.Value }, _currentBr);
                string code;
                if (botanicalSpeciesCode.TryGetValue(initParams.PreviousPlot.PlotCrop.BotanicalSpeciesId.Value,
                    out code) && string.Equals(code, "ZDU", StringComparison.Ordinal))
                {
                    fertiPlot.FertiPlotDescription.PastureAgeGpId =
                        _fertiGroupDataHelperService.GetFertiGroupDataId(FertiGroupKind.PastureAge, "1",
                            _currentBr);
                }
                else
                {
                    fertiPlot.FertiPlotDescription.PastureAgeGpId =
                        _fertiGroupDataHelperService.GetFertiGroupDataId(FertiGroupKind.PastureAge, null,
                            _currentBr);
                }
            }
            else
            {
                fertiPlot.FertiPlotDescription.PastureAgeGpId =
                    _fertiGroupDataHelperService.GetFertiGroupDataId(FertiGroupKind.PastureAge, null,
                        _currentBr);
            }
        }

        #endregion

        #region InitForNToUndersownCrop

        /// <summary>
        /// Si le formule codeest GBRET/GC alors ces champs sont initialisés par défaut
        /// </summary>
        /// <param name="fertiPlot">Fertiplot containing extension attribute datas</param>
        /// <param name="initParams">Parameters for initializing the ferti plot</param>
        private void InitForNToUndersownCrop(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // Clears the undersown fields first, so a plot without an undersown plot ends with
            // these five fields null.
            fertiPlot.FertiPlotDescription.UndersownCropId = null;
            fertiPlot.FertiPlotDescription.UndersownCropSowingDate = null;
            fertiPlot.FertiPlotDescription.UndersownCropDestructionDate = null;
            fertiPlot.FertiPlotDescription.DestructionModeId = null;
            fertiPlot.FertiPlotDescription.UndersownCropGrowthLevelId = null;

            // Returning here leaves the GBRET undersown pulse rate and kind id as they were, since
            // they are reset only further down.
            if (initParams.UndersownPlot == null)
                return;

            fertiPlot.FertiPlotDescription.UndersownCropId = initParams.UndersownPlot.PlotCrop.CropId;
            // The undersown plot's own sowing date wins. Otherwise the default loaded by GetData
            // for this plot id is used, and if there is none the date stays null. The dictionary
            // must have been loaded.
            if (initParams.UndersownPlot.PlotCrop.SowingDate != null)
            {
                fertiPlot.FertiPlotDescription.UndersownCropSowingDate =
                    initParams.UndersownPlot.PlotCrop.SowingDate;
            }
            else
            {
                DateTime? undersownCropSowingDate;
                if (_undersownCropSowingDates.TryGetValue(fertiPlot.FertiPlotDescription.PlotId,
                    out undersownCropSowingDate))
                {
                    fertiPlot.FertiPlotDescription.UndersownCropSowingDate = undersownCropSowingDate;
                }
            }

            // Same rule for the destruction date: the plot's own date first, then the GetData
            // default for this plot id.
            if (initParams.UndersownPlot.PlotCrop.DestructionDate != null)
            {
                fertiPlot.FertiPlotDescription.UndersownCropDestructionDate =
                    initParams.UndersownPlot.PlotCrop.DestructionDate;
            }
            else
            {
                DateTime? undersownCropDestructionDate;
                if (_undersownCropDestructionDates.TryGetValue(fertiPlot.FertiPlotDescription.PlotId,
                    out undersownCropDestructionDate))
                {
                    fertiPlot.FertiPlotDescription.UndersownCropDestructionDate = undersownCropDestructionDate;
                }
            }

            // Also clears the pulse rate, which is then copied only between two GBRET_GC ferti
            // plots.
            fertiPlot.FertiPlotDescription.DestructionModeId = null;
            fertiPlot.FertiPlotDescription.GBRETUndersownCropPulseCropRateId = null;

            if (string.Equals(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                    FertiMainFormulaCode.F_X_GBRET_GC, StringComparison.Ordinal) &&
                initParams.PreviousFertiPlot != null &&
                string.Equals(
                    initParams.PreviousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                    FertiMainFormulaCode.F_X_GBRET_GC, StringComparison.Ordinal))
            {
                fertiPlot.FertiPlotDescription.GBRETUndersownCropPulseCropRateId =
                    initParams.PreviousFertiPlot.FertiPlotDescription.GBRETUndersownCropPulseCropRateId;
            }

            // Copies the undersown crop kind only when both the current and the previous ferti
            // plot use GBRET_FORFAITAIRE.
            fertiPlot.FertiPlotDescription.GBRETUndersownCropKindId = null;
            if (string.Equals(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                    FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE, StringComparison.Ordinal) &&
                initParams.PreviousFertiPlot != null)
            {
                if (string.Equals(
                        initParams.PreviousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                        FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE, StringComparison.Ordinal))
                {
                    fertiPlot.FertiPlotDescription.GBRETUndersownCropKindId =
                        initParams.PreviousFertiPlot.FertiPlotDescription.GBRETUndersownCropKindId;
                }
            }
        }

        #endregion

        /// <summary>
        /// Public, with its own result parameter. The six listed formulas get the default variety
        /// outlet from the list helper; any other formula, including null, gets null.
        /// </summary>
        public void InitVarietyOutlet(FertiPlot fertiPlot, string mainFormulaCode, BusinessResult businessResult)
        {
            if (string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_CAUCAPSW, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_NF, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_PCN, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_MRA, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_LOR, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_GC, StringComparison.Ordinal))
            {
                fertiPlot.FertiPlotDescription.VarietyOutletId =
                    _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.VarietyOutlet, businessResult);
            }
            else
            {
                fertiPlot.FertiPlotDescription.VarietyOutletId = null;
            }
        }

        /// <summary>
        /// Copies the meslin pulse id only when both the current and the previous ferti plot use
        /// GBRET_GC. Otherwise it is null.
        /// </summary>
        private static void InitMeslinPulseId(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            var mainFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            fertiPlot.FertiPlotDescription.MeslinPulseId = null;
            if (string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_GC, StringComparison.Ordinal))
            {
                if (initParams.PreviousFertiPlot != null)
                {
                    if (string.Equals(
                            initParams.PreviousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                            FertiMainFormulaCode.F_X_GBRET_GC, StringComparison.Ordinal))
                    {
                        fertiPlot.FertiPlotDescription.MeslinPulseId =
                            initParams.PreviousFertiPlot.FertiPlotDescription.MeslinPulseId;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the main meadow farming mode when the current and previous formulas are each
        /// either GBRET_PRAIRIE or GBRET_DEROBEE. Mixing is allowed, so current DEROBEE with
        /// previous PRAIRIE still copies.
        /// </summary>
        private static void InitMainMeadowFarmingModeId(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            var mainFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            fertiPlot.FertiPlotDescription.MainMeadowFarmingModeId = null;
            if (initParams.PreviousFertiPlot != null)
            {
                if (string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_PRAIRIE, StringComparison.Ordinal) ||
                    string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_DEROBEE, StringComparison.Ordinal))
                {
                    if (string.Equals(
                            initParams.PreviousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                            FertiMainFormulaCode.F_X_GBRET_PRAIRIE, StringComparison.Ordinal) ||
                        string.Equals(
                            initParams.PreviousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                            FertiMainFormulaCode.F_X_GBRET_DEROBEE, StringComparison.Ordinal))
                    {
                        fertiPlot.FertiPlotDescription.MainMeadowFarmingModeId =
                            initParams.PreviousFertiPlot.FertiPlotDescription.MainMeadowFarmingModeId;
                    }
                }
            }
        }

        /// <summary>
        /// On report SowingDate, HarvestingDate
        /// </summary>
        private static void InitSowingAndHarvestingDate(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // Both dates are cleared for every formula. Formulas missing from the list below keep
            // them null.
            var mainFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            fertiPlot.FertiPlotDescription.SowingDate = null;
            fertiPlot.FertiPlotDescription.HarvestingDate = null;

            // The inclusive-dose formulas and the listed codes take dates. Autre_F, for example,
            // is not listed here, so its dates stay null.
            if (FertiMethodRule.IsInclusiveDoseMainFormula(mainFormulaCode)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_NF, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_CAUMSW, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_CAUCAPSW, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_Forfaitaire, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_CAUPrairie, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_GC, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_PRAIRIE, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_LOR, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_MRA, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_PCN, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_LEGINDUST, StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_DEROBEE, StringComparison.Ordinal))
            {
                // A plot whose crop matches the description's crop supplies real dates, but only
                // those earlier than 31 December of HarvestYearCode.
                if (initParams.Plot != null && fertiPlot.FertiPlotDescription.CropId.IsEqual(initParams.Plot.PlotCrop.CropId))
                {
                    // Prefill from plotCrop.SowingDate
                    if (initParams.Plot.PlotCrop.SowingDate != null &&
                        initParams.Plot.PlotCrop.SowingDate <
                        new DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode, 12, 31))
                    {
                        // A sowing date on or after 31 December of the harvest year code is
                        // dropped and left null.
                        fertiPlot.FertiPlotDescription.SowingDate = initParams.Plot.PlotCrop.SowingDate;
                    }

                    // Prefill from plotCrop.HarvestingDate
                    if (initParams.Plot.PlotCrop.HarvestingDate != null &&
                        fertiPlot.FertiPlotDescription.SowingDate != null &&
                        fertiPlot.FertiPlotDescription.SowingDate.Value.IsLessThan(
                            initParams.Plot.PlotCrop.HarvestingDate.Value) &&
                        initParams.Plot.PlotCrop.HarvestingDate <
                        new DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode, 12, 31) ||
                        initParams.Plot.PlotCrop.HarvestingDate != null &&
                        initParams.Plot.PlotCrop.HarvestingDate <
                        new DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode, 12, 31))
                    {
                        // Because the second alternative of the OR needs only the date limit, a
                        // harvesting date before 31 December of the harvest year code is copied
                        // whether or not a sowing date was set.
                        fertiPlot.FertiPlotDescription.HarvestingDate =
                            initParams.Plot.PlotCrop.HarvestingDate;
                    }
                }
                else if (initParams.MainLookupCrop != null)
                {
                    // With no matching plot, dates are built from the lookup crop's estimated
                    // month and day, placed in HarvestYear.
                    fertiPlot.FertiPlotDescription.SowingDate = null;
                    fertiPlot.FertiPlotDescription.HarvestingDate = null;

                    if (initParams.MainLookupCrop.EstimatedSowingDate != null && initParams.HarvestYear > 0)
                    {
                        // Only the month and day of the estimate are kept. A HarvestYear of 0 or
                        // below skips the date.
                        fertiPlot.FertiPlotDescription.SowingDate =
                            new DateTime(initParams.HarvestYear,
                                initParams.MainLookupCrop.EstimatedSowingDate.Value.Month,
                                initParams.MainLookupCrop.EstimatedSowingDate.Value.Day);
                    }

                    if (initParams.MainLookupCrop.EstimatedHarvestDate != null && initParams.HarvestYear > 0)
                    {
                        // CA-2130
                        fertiPlot.FertiPlotDescription.HarvestingDate =
                            new DateTime(initParams.HarvestYear,
                                initParams.MainLookupCrop.EstimatedHarvestDate.Value.Month,
                                initParams.MainLookupCrop.EstimatedHarvestDate.Value.Day);
                    }

                    // Test if sowing | harvesting date are consistent -> If not recalculate sowing date year
                    if (fertiPlot.FertiPlotDescription.SowingDate != null &&
                        fertiPlot.FertiPlotDescription.HarvestingDate != null &&
                        fertiPlot.FertiPlotDescription.SowingDate.Value.IsGreaterThan(
                            fertiPlot.FertiPlotDescription.HarvestingDate.Value))
                    {
                        // With sowing at month 10 day 15 and harvest at month 7 day 20 in year N,
                        // sowing falls after harvest, so it moves to month 10 day 15 of year N-1.
                        fertiPlot.FertiPlotDescription.SowingDate =
                            fertiPlot.FertiPlotDescription.SowingDate.Value.AddYears(-1);
                    }
                }
            }
        }

        /// <summary>
        /// Only for CAUPrairie with lookup crop code "RGID", and only when no stop id was carried
        /// from the previous plot. Then the group default is used, which needs the group helper.
        /// </summary>
        private void InitLammasShootStopGpId(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            if (string.Equals(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
                FertiMainFormulaCode.F_X_CAUPrairie, StringComparison.Ordinal))
            {
                if (!fertiPlot.FertiPlotDescription.LammasShootStopGpId.HasValue &&
                    initParams.MainLookupCrop.FertiCropCode.Equals("RGID"))
                {
                    fertiPlot.FertiPlotDescription.LammasShootStopGpId =
                        _fertiGroupDataHelperService.GetFertiGroupDataId(FertiGroupKind.ShootStop, null,
                            _currentBr);
                }
            }
        }

        /// <summary>
        /// For unmanaged crop codes, ResiduesId is left at the null set earlier in InitForN.
        /// Otherwise it comes from the matching plot crop or from the lookup crop.
        /// </summary>
        private static void InitResiduesId(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            if (IsResidueUnmanaged(initParams.MainLookupCrop.FertiCropCode))
                return;
            
            if (initParams.Plot != null && fertiPlot.FertiPlotDescription.CropId.IsEqual(initParams.Plot.PlotCrop.CropId))
            {
                fertiPlot.FertiPlotDescription.ResiduesId = initParams.Plot.PlotCrop.ResiduesId;
            }
            else if (initParams.MainLookupCrop != null)
            {
                fertiPlot.FertiPlotDescription.ResiduesId = initParams.MainLookupCrop.ResiduesId;
            }
        }

        /// <summary>
        /// Clears grape stalks and residue yield first, then refills them with the same source rule
        /// as residues: the matching plot crop, or else the lookup crop.
        /// </summary>
        private static void InitResidueYieldAndExportedGrapeStalks(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            fertiPlot.FertiPlotDescription.IsExportedGrapeStalks = false;
            fertiPlot.FertiPlotDescription.ResidueYield = null;
            fertiPlot.FertiPlotDescription.ResidueYieldUnitId = null;

            if (IsResidueUnmanaged(initParams.MainLookupCrop.FertiCropCode))
                return;
            if (initParams.Plot != null && fertiPlot.FertiPlotDescription.CropId.IsEqual(initParams.Plot.PlotCrop.CropId))
            {
                fertiPlot.FertiPlotDescription.IsExportedGrapeStalks =
                    initParams.Plot.PlotCrop.IsExportedGrapeStalks;
                fertiPlot.FertiPlotDescription.ResidueYield = initParams.Plot.PlotCrop.ResidueYield;
                fertiPlot.FertiPlotDescription.ResidueYieldUnitId =
                    initParams.Plot.PlotCrop.ResidueYieldUnitId;
            }
            else if (initParams.MainLookupCrop != null)
            {
                fertiPlot.FertiPlotDescription.IsExportedGrapeStalks = initParams.MainLookupCrop.IsExportedGrapeStalks;
                fertiPlot.FertiPlotDescription.ResidueYield = initParams.MainLookupCrop.ResidueYield;
                fertiPlot.FertiPlotDescription.ResidueYieldUnitId = initParams.MainLookupCrop.ResidueYieldUnitId;
            }
        }

        /// <summary>
        /// Ordinal match against four fixed codes. A null code returns false, so that crop is
        /// treated as managed.
        /// </summary>
        private static bool IsResidueUnmanaged(string fertiCropCode)
        {
            return new List<string> { "PPERM", "PTEMP", "JACH1", "JACH2" }.Contains(fertiCropCode);
        }

        /// <summary>
        /// Null or empty modes count as valid. Otherwise only non-null rates are summed, and the
        /// sum must be exactly 100: 60 and 40 pass, 60 and 30 fail, and 100 plus a null rate
        /// passes.
        /// </summary>
        private static bool CheckMeadowFarmingModeRate(FertiPlotDescription description)
        {
            decimal rateSum = 0;
            if (EnumerableHelper.IsNullOrEmpty(description.MeadowFarmingModes))
            {
                return true;
            }

            foreach (var mode in description.MeadowFarmingModes.Where(mode => mode.MeadowFarmingModeYieldRate.HasValue))
            {
                rateSum += mode.MeadowFarmingModeYieldRate.Value;
            }

            return rateSum == 100;
        }

        #region Methods Used for EXPERT service level

        /// <summary>
        /// Used by the engine overload of Execute. It sets the N balance starting date and, for
        /// PCN, the raising date and canola defaults. Engine results come back through
        /// FertiEngineData.FertiEngineDataOut.
        /// </summary>
        private void InitForN(FertiPlot fertiPlot, InitFertiPlotParams initParams,
            FertiEngineBase fertiEngine)
        {
            // Don't do the init when it's not a N element
            if (fertiEngine.FertiElement != FertiElements.N)
                return;

            string formulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;

            #region NBalanceStartingDate

            // Overwrites the stored starting date, so a formula without a rule sets it to null.
            fertiPlot.FertiPlotDescription.NBalanceStartingDate = InitNBalanceStartingDate(formulaCode,
                fertiPlot.FertiPlotDescription.ResiduAnalysisDate,
                fertiEngine);

            //CA-2364
            if (String.Equals(formulaCode, FertiMainFormulaCode.F_X_PCN, StringComparison.Ordinal))
            {
                // Asks the engine to place RaisingDelay in its output data. The value is then read
                // back from FertiEngineDataOut.
                fertiEngine.GetReferenceValue("RaisingDelay", fertiEngine.FertiEngineData);

                if (fertiEngine.FertiEngineData.FertiEngineDataOut.RaisingDelay != null)
                {
                    if (fertiPlot.FertiPlotDescription.SowingDate != null)
                    {
                        // Adds the delay in days to the sowing date: a delay of 30 gives sowing
                        // plus 30 days. Without a sowing date or a delay, RaisingDate keeps its
                        // value.
                        fertiPlot.FertiPlotDescription.RaisingDate = fertiPlot.FertiPlotDescription.SowingDate.Value
                            .AddDays(
                                (double)fertiEngine.FertiEngineData.FertiEngineDataOut.RaisingDelay);
                    }
                }

                // For PCN with a winter canola crop, sets development level 4 and DefaultCropGD,
                // then applies the canola defaults.
                if (FertiDataCode.WinterCanolaCodes.Contains(initParams.MainLookupCrop.FertiCropCode))
                {
                    // récupérer l'id
                    fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId =
                        Convert.ToInt32(FertiNBalanceStartDevelopmentLevel.LoopDevLevel4.StringValueOf(),
                            CultureInfo.InvariantCulture);

                    // récupérer le type d'absorption d'azote : Canola
                    fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind = FertiDataSourceKind.DefaultCropGD;

                    // Errors from the defaults step go to the current result returned by Execute.
                    InitDefaultDataNBalanceStartAbs(fertiPlot, _currentBr);
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Only hybrid corn ("MAISS") with the six listed formulas, or COLZHYS with NF, LOR or PCN,
        /// gets an occupancy label and a TheoricYield. Every other combination clears both labels
        /// and the yield.
        /// </summary>
        public void InitializeFemaleOccupancyCoeffLabel(FertiPlot fertiPlot, string formulaCode,
            string cropCode, BusinessResult businessResult)
        {
            #region CornFemaleOccupancyCoeffLabelId + RapeFemaleOccupancyCoeffLabelId + TheoricYield

            if (String.Equals(cropCode, "MAISS", StringComparison.Ordinal))
            {
                if (String.Equals(formulaCode, FertiMainFormulaCode.F_X_CAUMSW, StringComparison.Ordinal)
                    || String.Equals(formulaCode, FertiMainFormulaCode.F_X_CAUCAPSW, StringComparison.Ordinal)
                    || String.Equals(formulaCode, FertiMainFormulaCode.F_X_NF, StringComparison.Ordinal)
                    || String.Equals(formulaCode, FertiMainFormulaCode.F_X_PCN, StringComparison.Ordinal)
                    || String.Equals(formulaCode, FertiMainFormulaCode.F_X_MRA, StringComparison.Ordinal)
                    || String.Equals(formulaCode, FertiMainFormulaCode.F_X_LOR, StringComparison.Ordinal))
                {
                    // On load la femaleOccupancyRateLabel pour le MAIS

                    fertiPlot.FertiPlotDescription.CornFemaleOccupancyCoeffLabelId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.CornFemaleOccupancyRate, businessResult);
                    // Lifted decimal division, so a null ObjectiveYield gives a null TheoricYield.
                    // A yield of 71 gives 100.
                    fertiPlot.FertiPlotDescription.TheoricYield = fertiPlot.FertiPlotDescription.ObjectiveYield / _cornFemalesLoadFactor;

                    // Et on raz le femaleOccupancyRateLabel pour la COLZA
                    fertiPlot.FertiPlotDescription.RapeFemaleOccupancyCoeffLabelId = null;
                    // Returns so the common reset at the end does not undo the corn values.
                    return;
                }
            }

            if (String.Equals(cropCode, FertiCropCode.COLZHYS, StringComparison.Ordinal))
            {
                if (String.Equals(formulaCode, FertiMainFormulaCode.F_X_NF, StringComparison.Ordinal)
                    || String.Equals(formulaCode, FertiMainFormulaCode.F_X_LOR, StringComparison.Ordinal)
                    || String.Equals(formulaCode, FertiMainFormulaCode.F_X_PCN, StringComparison.Ordinal))
                {
                    // On load la femaleOccupancyRateLabel pour la COLZA

                    fertiPlot.FertiPlotDescription.RapeFemaleOccupancyCoeffLabelId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.RapeFemaleOccupancyRate, businessResult);
                    // A yield of 60 divided by 0.75 gives a TheoricYield of 80.
                    fertiPlot.FertiPlotDescription.TheoricYield = fertiPlot.FertiPlotDescription.ObjectiveYield / _rapeFemalesLoadFactor;

                    // Et on raz le femaleOccupancyRateLabel pour la MAIS
                    fertiPlot.FertiPlotDescription.CornFemaleOccupancyCoeffLabelId = null;
                    // Returns so the final reset does not clear the rape values.
                    return;
                }
            }

            // Si ce n'est ni le MAIS ni le COLZA -> On raz les FemaleOccupancyCoeffLabel
            fertiPlot.FertiPlotDescription.CornFemaleOccupancyCoeffLabelId = null;
            // Also reached for corn or rape when the formula is not in its list.
            fertiPlot.FertiPlotDescription.RapeFemaleOccupancyCoeffLabelId = null;
            // A crop without an occupancy label has no theoretical yield.
            fertiPlot.FertiPlotDescription.TheoricYield = null;

            #endregion
        }

        /// <summary>
        /// Static, so it can be called without an instance. For the listed formulas it returns the
        /// residue analysis date when one exists. For NF without one it returns the engine's
        /// default starting date. Every other case returns null.
        /// </summary>
        public static DateTime? InitNBalanceStartingDate(string mainFormulaCode,
            DateTime? residuAnalysisDate, FertiEngineBase fertiEngine)
        {
            DateTime? nBalanceStartingDate = null;

            if (string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_NF,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_CAUMSW,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_CAUCAPSW,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_GC,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_PCN,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_Forfaitaire,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_Autre_F,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_LOR,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_MRA,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_LEGINDUST,
                    StringComparison.Ordinal)
                || string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE,
                    StringComparison.Ordinal))
            {
                // A residue analysis date takes priority over the engine default, even for NF.
                if (residuAnalysisDate != null)
                {
                    nBalanceStartingDate = residuAnalysisDate;
                }
                else if (string.Equals(mainFormulaCode, FertiMainFormulaCode.F_X_NF, StringComparison.Ordinal))
                {
                    // Loads the default into the engine's output data, which is read on the next
                    // line.
                    fertiEngine.GetFertiVariable(fertiEngine.FertiEngineData, FertiElements.N,
                        new List<string> { "DefaultNBalanceStartingDate" });
                    nBalanceStartingDate = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultNBalanceStartingDate;
                }
            }

            return nBalanceStartingDate;
        }

        /// <summary>
        /// Fills defaults for the first absorption kind that is not NoSource, checked in the order
        /// cereal, canola, lin, and forces the other two to NoSource. If cereal and canola are both
        /// set, cereal wins and canola is reset.
        /// </summary>
        public void InitDefaultDataNBalanceStartAbs(FertiPlot fertiPlot, BusinessResult businessResult)
        {
            // The cereal branch applies defaults only for ArbitratorSource. Any other cereal kind
            // clears the tiller count and density.
            if (fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind != FertiDataSourceKind.NoSource)
            {
                // Reset des autres impacté
                fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind = FertiDataSourceKind.NoSource;
                fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind = FertiDataSourceKind.NoSource;

                // The absorbed cereal N is cleared in both cereal cases.
                fertiPlot.FertiPlotDescription.NAbsorbedCereals = default(decimal?);

                //CA-2661
                if (fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind == FertiDataSourceKind.ArbitratorSource)
                {
                    // valeurs par défaut basées sur l'espèce et l'année
                    var fertiDefaultValues = _fertiInitHelperService.GetFertiDefaultValues(fertiPlot.FertiPlotDescription.CityId,
                        fertiPlot.FertiPlotDescription.HarvestYearId);

                    // Prefers the tiller count from the defaults for the plot's city and harvest
                    // year, and falls back to the list default when none is found. Needs the init
                    // helper.
                    if (fertiDefaultValues != null && fertiDefaultValues.NumberOfTillersId != null)
                    {
                        fertiPlot.FertiPlotDescription.NumberOfTillersId = fertiDefaultValues.NumberOfTillersId;
                    }
                    else
                    {
                        fertiPlot.FertiPlotDescription.NumberOfTillersId =
                            _fertiListDataHelperService.GetFertiListDataDefaultId(
                                FertiListDataKind.NumberOfTillers,
                                businessResult);
                    }
                        

                    // Always 250 for ArbitratorSource, whatever tiller count source was used.
                    fertiPlot.FertiPlotDescription.NBalanceStartDensity = _defaultCerealsNBalanceStartDensity;
                }
                else
                {

                    // Other cereal kinds keep no tiller count or density.
                    fertiPlot.FertiPlotDescription.NumberOfTillersId = null;
                    fertiPlot.FertiPlotDescription.NBalanceStartDensity = null;
                }
            }
            else if (fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind !=
                     FertiDataSourceKind.NoSource)
            {
                // Reset des autres impacté
                fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind = FertiDataSourceKind.NoSource;
                fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind = FertiDataSourceKind.NoSource;


                // Both canola fresh weights are cleared whichever canola kind applies.
                fertiPlot.FertiPlotDescription.CanolaFreshWeightBegWinter = default(decimal?);
                fertiPlot.FertiPlotDescription.CanolaFreshWeightEndWinter = default(decimal?);

                // CA-2661
                if (fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind ==
                    FertiDataSourceKind.DefaultCropGD) // Canola
                {
                    // Valeurs dépendantes du stade de développement et de la densité
                    fertiPlot.FertiPlotDescription.NAbsorbedCanola = _defaultNAbsorbedCanola;

                    // Default GD de l'arbitre
                    fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId =
                        int.Parse(
                            EnumHelper.GetDataValue(
                                FertiNBalanceStartDevelopmentLevel.LoopDevLevel4),
                            CultureInfo.InvariantCulture);
                }
                else
                {
                    // A canola kind other than DefaultCropGD leaves no absorbed amount and no
                    // development stage.
                    fertiPlot.FertiPlotDescription.NAbsorbedCanola = default(decimal?);
                    fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId = default(int?);
                }
            }
            else if (fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind != FertiDataSourceKind.NoSource)
            {
                // Reset des autres impacté
                fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind = FertiDataSourceKind.NoSource;
                // Lin clears the other two kinds, like the branches above.
                fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind = FertiDataSourceKind.NoSource;

                // Absorbed lin is cleared. Only the development stage gets a default, and only for
                // ArbitratorSource.
                fertiPlot.FertiPlotDescription.NAbsorbedLin = default(decimal?);

                // CA-2661
                if (fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind ==
                    FertiDataSourceKind.ArbitratorSource) // Linsamon
                {
                    // RG CA-2364 Si ce n'est pas NoSource pour N-abs Lin : Init des champs stade avec code '6' (pleine floraison)
                    fertiPlot.FertiPlotDescription.LinNBalanceStartDevelopmentId =
                        _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.LinBalanceStartDevelopment, businessResult);
                }
                else
                {
                    // Any other lin kind leaves the lin stage empty.
                    fertiPlot.FertiPlotDescription.LinNBalanceStartDevelopmentId = null;
                }
            }
            else
            {
                /* Le user a selectionné ce qui ne nécessite pas le rappel d'une fonction de calcul (c-a-d. NoSource) */
                fertiPlot.FertiPlotDescription.NAbsorbedCereals = default(decimal?);

                // With every kind at NoSource, all cereal, canola and lin absorption fields are
                // cleared.
                fertiPlot.FertiPlotDescription.NumberOfTillersId = default(Guid?);
                fertiPlot.FertiPlotDescription.NBalanceStartDensity = default(decimal?);

                fertiPlot.FertiPlotDescription.CanolaFreshWeightBegWinter = default(decimal?);
                fertiPlot.FertiPlotDescription.CanolaFreshWeightEndWinter = default(decimal?);

                fertiPlot.FertiPlotDescription.NAbsorbedCanola = default(decimal?);
                fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId = default(int?);

                fertiPlot.FertiPlotDescription.NAbsorbedLin = default(decimal?);
                fertiPlot.FertiPlotDescription.LinNBalanceStartDevelopmentId = default(Guid?);
            }
        }

        /// <summary>
        /// Clears dates that cannot hold for the campaign. It reads the delays loaded by GetData
        /// and treats a missing delay as 0 days.
        /// </summary>
        public void ResetInvalidateDates(FertiPlot fertiPlot)
        {
            //Gestion precocité Semis and UndersownCropDestructionDate avant la date moin 2 ans 
            if (fertiPlot.FertiPlotDescription.UndersownCropDestructionDate != null)
            {
                // The window runs from 1 September of HarvestYearCode minus 2 up to 31 August of
                // HarvestYearCode, end excluded. A destruction date on that 31 August or later, or
                // before the start, is cleared.
                DateTime minDateCampaign = new DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode -2 , 09, 01);
                DateTime maxDateCampaign = new DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode, 08, 31);
                if (fertiPlot.FertiPlotDescription.UndersownCropDestructionDate
                        .IsLessThan(minDateCampaign) || fertiPlot.FertiPlotDescription.UndersownCropDestructionDate.IsGreaterThanOrEqualTo(maxDateCampaign))

                {
                    fertiPlot.FertiPlotDescription.UndersownCropDestructionDate = null;
                }
            }

            // Both dates are needed; otherwise the harvest check is skipped and the harvesting
            // date is kept.
            if (fertiPlot.FertiPlotDescription.HarvestingDate != null && fertiPlot.FertiPlotDescription.NBalanceStartingDate != null)
            {
                decimal? nonAbsorbDelay = null;

                // Without a crop id or loaded delays, the delay stays null and counts as 0 days.
                if (!fertiPlot.FertiPlotDescription.CropId.IsNullOrEmpty() && _nonAbsorbDelays != null)
                {
                    _nonAbsorbDelays.TryGetValue(fertiPlot.FertiPlotDescription.CropId!.Value, out nonAbsorbDelay);
                }

                // A null delay stays 0, so a harvest on or before the starting date itself is
                // enough to clear it.
                var doubleValue = 0D;
                if (nonAbsorbDelay != null)
                    doubleValue = Convert.ToDouble(nonAbsorbDelay.Value, CultureInfo.InvariantCulture);

                #region CA-2505 : Ajout des correction sur la derniere absorption

                var formulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;

                // With starting date S and a 20-day delay, a harvesting date on or before S plus
                // 20 days is cleared together with the ending absorb date. The four listed GBRET
                // formulas are exempt.
                if ((fertiPlot.FertiPlotDescription.HarvestingDate.Value
                     .IsLessThanOrEqualTo(fertiPlot.FertiPlotDescription.NBalanceStartingDate.Value.AddDays(doubleValue)))
                    && (!string.Equals(formulaCode, FertiMainFormulaCode.F_X_GBRET_GC,
                            StringComparison.Ordinal))
                    && (!string.Equals(formulaCode, FertiMainFormulaCode.F_X_GBRET_PRAIRIE,
                            StringComparison.Ordinal))
                    && (!string.Equals(formulaCode, FertiMainFormulaCode.F_X_GBRET_LEGINDUST,
                            StringComparison.Ordinal))
                    && (!string.Equals(formulaCode, FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE,
                            StringComparison.Ordinal))
                   )
                {
                    // The ending absorb date is cleared together with the harvesting date.
                    fertiPlot.FertiPlotDescription.HarvestingDate = null;
                    fertiPlot.FertiPlotDescription.EndingAbsorbDate = null;
                }
                #endregion
            }
        }

        #endregion

        #endregion
    }
}
