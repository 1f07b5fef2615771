/*
 * Builds the one- and two-seasons-back history of a fertilization plot. GetData first loads
 * yields, residue yields, default remains-after-winter and the meadow lookup lists in bulk for
 * every plot. Execute then fills one FertiPlot per call from those cached dictionaries, from the
 * previous FertiPlot and from the raw plots in InitFertiPlotParams. Execute reads fields that
 * GetData filled, so GetData must run once before the per-plot loop. Execute runs a common step
 * first, because it sets the previous and penultimate crop and residue ids that the N and
 * P/K/Ca/Mg steps then read.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;


namespace Lanlavik.PV.Core.Fertilizing.InitFerti
{
    public class InitFertiHistory
    {
        #region Variables privées

        /// <summary>
        /// Result of the current GetData or Execute call. Each public call replaces it, and the
        /// private steps and helper calls add their errors to it.
        /// </summary>
        private BusinessResult _currentBr;

        /// <summary>
        /// Gives the default list-data ids used by InitCropSystem and InitAveragePracticeOf10Years.
        /// </summary>
        private readonly FertiListDataHelperService _fertiListDataHelperService;
        /// <summary>
        /// Meadow farming-mode lists keyed by kind. GetData fills them only when previous plot ids
        /// are given, and InitPenultimateDatas indexes them directly.
        /// </summary>
        private Dictionary<FertiListDataKind, LookupFertiListDataCollection> _listResults;
        /// <summary>
        /// Pasture-age groups (GP and GPRET kinds), used to map a previous pasture-age group to its
        /// GPRET group by name.
        /// </summary>
        private Dictionary<FertiGroupKind, LookupFertiGroupCollection> _groupResults;

        /// <summary>
        /// Raw yields keyed by previous plot id. They are divided by the yield unit's conversion
        /// before being stored on the FertiPlot.
        /// </summary>
        private Dictionary<System.Guid, decimal?> _previousYields;
        private Dictionary<System.Guid, decimal?> _penultimateYields;
        /// <summary>
        /// Raw residue yields keyed by previous plot id. They are divided by the ton unit's
        /// conversion when the residues id is 3.
        /// </summary>
        private Dictionary<System.Guid, decimal?> _previousYieldResidues;
        private Dictionary<System.Guid, decimal?> _penultimateYieldResidues;
        /// <summary>
        /// Default remains-after-winter keyed by previous crop id, not by plot id. It is read only
        /// for the PCN formula when there is no previous FertiPlot.
        /// </summary>
        private Dictionary<System.Guid, decimal?> _previousDefaultRemainsAfterWinter;
        /// <summary>
        /// Units with their Conversion divisors. They are searched by Id for yield units and by the
        /// symbol "t" for residues.
        /// </summary>
        private readonly UnitCollection _memorizedUnits;

        #endregion

        #region Constructeur

        /// <summary>
        /// The unit collection and helper service are kept for the life of the object and shared by
        /// every Execute call.
        /// </summary>
        public InitFertiHistory(UnitCollection memorizedUnits, FertiListDataHelperService fertiListDataHelperService)
        {
            _memorizedUnits = memorizedUnits;
            _fertiListDataHelperService = fertiListDataHelperService;
        }

        #endregion

        #region Méthodes publiques

        /// <summary>
        /// Récupère les champs historiques en masse pour tous les plots
        /// Action à réaliser avant la boucle d'initialisation des plots
        /// </summary>
        /// <param name="previousPlotIds"></param>
        /// <param name="penultimatePlotIds"></param>
        /// <param name="previousCropIds"></param>
        /// <returns></returns>
        public BusinessResult GetData(List<System.Guid> previousPlotIds, List<System.Guid> penultimatePlotIds, List<System.Guid> previousCropIds)
        {
            // Each stage after this one runs only while the shared result is still a success, so
            // one failed lookup skips the later ones.
            _currentBr = new BusinessResult();

            if (previousPlotIds.IsNotNullOrEmpty())
            {
                // The same shared result is handed to each default-data lookup. ToList passes a
                // new list rather than the caller's own instance.
                _previousYields = FertiDalService.GetDefaultData<decimal?>("PreviousYield", previousPlotIds.ToList(), _currentBr);
                _previousYieldResidues = FertiDalService.GetDefaultData<decimal?>("PreviousYieldResidues", previousPlotIds.ToList(), _currentBr);

                // The meadow groups and lists are loaded only on this branch. When previousPlotIds
                // is null or empty, _groupResults and _listResults keep their earlier value, which
                // is null on a fresh instance.
                var srv = new LoadFertilizingService();

                _groupResults = srv.LoadFertiGroups(new LookupFertiGroupFilter()
                {
                    LoadingLevel = PV.Common.LoadingLevel.Full,
                    FertiGroupKinds = new List<FertiGroupKind> { FertiGroupKind.PrairieAgeGP, FertiGroupKind.PrairieAgeGPRET }
                }, out var br);

                // Each load returns its own result through br. Merging it folds its outcome into
                // the shared result before the next IsSuccess check.
                _currentBr.Merge(br);

                _listResults = srv.LoadFertiListDatas(new LookupFertiListDataFilter()
                {
                    LoadingLevel = PV.Common.LoadingLevel.Full,
                    FertiListDataKinds = new List<FertiListDataKind> { FertiListDataKind.PrairieFarmingMode, FertiListDataKind.PrairieFarmingModeGRET }
                }, out br);

                _currentBr.Merge(br);
            }

            // Penultimate yields are keyed by penultimate plot ids, a separate set from the
            // previous plot ids.
            if (_currentBr.IsSuccess && penultimatePlotIds.IsNotNullOrEmpty())
            {
                _penultimateYields = FertiDalService.GetDefaultData<decimal?>("PenultimateYield", penultimatePlotIds.ToList(), _currentBr);
                _penultimateYieldResidues = FertiDalService.GetDefaultData<decimal?>("PenultimateYieldResidues", penultimatePlotIds.ToList(), _currentBr);
            }

            if (_currentBr.IsSuccess && previousCropIds.IsNotNullOrEmpty())
            {
                // Keyed by crop id, so the caller's crop list is passed as-is rather than copied.
                _previousDefaultRemainsAfterWinter = FertiDalService.GetDefaultData<decimal?>("DefaultRemainsAfterWinter", previousCropIds, _currentBr);
            }

            return _currentBr;
        }

        /// <summary>
        /// Méthodes d'Initialisation de la série historique j-1 et j-2
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="initFertiPlotParams"></param>       
        public BusinessResult Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams)
        {
            // A fresh result per plot keeps one plot's errors from carrying into the next plot.
            _currentBr = new BusinessResult();
            // The order matters. CommonInit sets PreviousCropId, PenultimateCropId and the
            // residues ids, which InitForN and InitForPKCaMg read afterwards.
            CommonInit(fertiPlot, initFertiPlotParams);
            InitForN(fertiPlot, initFertiPlotParams);
            InitForPKCaMg(fertiPlot, initFertiPlotParams);
            InitForCa(fertiPlot, initFertiPlotParams);
            return _currentBr;
        }

        #endregion

        #region Méthodes privées

        private void CommonInit(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // The common history is rebuilt when N is requested or when the engine service level
            // is used, even if only P, K, Ca or Mg were asked for.
            if (initParams.ElementsToInitialize.HasFlag(FertiElements.N) || initParams.ServiceLevel == ServiceLevel.Engine)
            {
                InitCommonPreviousDatas(fertiPlot, initParams);
                InitCommonPenultimateDatas(fertiPlot, initParams);
            }
        }

        private void InitCommonPreviousDatas(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // Every previous-season field is cleared first, so a missing previous plot leaves no
            // stale values from an earlier run.
            fertiPlot.FertiPlotDescription.PreviousCropId = null;
            fertiPlot.FertiPlotDescription.PreviousYield = null;
            fertiPlot.FertiPlotDescription.PreviousYieldUnitId = null;
            fertiPlot.FertiPlotDescription.PreviousResiduesId = null;
            fertiPlot.FertiPlotDescription.PreviousHarvestingDate = null;
            fertiPlot.FertiPlotDescription.PreviousYieldResidues = null;

            if (initParams.PreviousPlot == null)
            {
                return;
            }

            fertiPlot.FertiPlotDescription.PreviousCropId = initParams.PreviousPlot.PlotCrop.CropId;
            fertiPlot.FertiPlotDescription.PreviousYieldUnitId = initParams.PreviousPlot.PlotCrop.YieldUnitId;


            // The yield is set only when a raw yield exists for this previous plot and a unit id
            // is present. Otherwise PreviousYield stays null from the reset above.
            if (_previousYields.IsNotNullOrEmpty()
                && _previousYields.TryGetValue(initParams.PreviousPlot.Id, out decimal? previousYield)
                && previousYield.HasValue
                && !fertiPlot.FertiPlotDescription.PreviousYieldUnitId.IsNullOrEmpty())
            {

                // A unit id absent from the memorized units gives a null conversion. The
                // comparison with zero is then false, so no division happens. For example, a raw
                // yield of 60 with a conversion of 0.1 gives 60 / 0.1 = 600.
                var conversion = _memorizedUnits.FirstOrDefault(item => item.Id == fertiPlot.FertiPlotDescription.PreviousYieldUnitId)?.Conversion;
                if (conversion > decimal.Zero)
                {
                    fertiPlot.FertiPlotDescription.PreviousYield = (previousYield / conversion);
                }
            }

            fertiPlot.FertiPlotDescription.PreviousResiduesId = initParams.PreviousPlot.PlotCrop.ResiduesId;
            fertiPlot.FertiPlotDescription.PreviousHarvestingDate = initParams.PreviousPlot.PlotCrop.HarvestingDate;

            // Residue yields are filled only when the residues id equals 3. The lookup key here is
            // PreviousPlotId already on the description, not PreviousPlot.Id.
            if (fertiPlot.FertiPlotDescription.PreviousResiduesId.HasValue
                && fertiPlot.FertiPlotDescription.PreviousResiduesId.Value == 3
                && _previousYieldResidues.IsNotNullOrEmpty()
                && fertiPlot.FertiPlotDescription.PreviousPlotId.HasValue
                && _previousYieldResidues.TryGetValue(fertiPlot.FertiPlotDescription.PreviousPlotId.Value, out decimal? previousYieldResidues))
            {
                // A null ton conversion leaves PreviousYieldResidues null here, unlike
                // InitForPKCaMg, which keeps the raw value in that case.
                var conversion = GetUnitTonConversion();

                if (conversion.HasValue)
                {
                    fertiPlot.FertiPlotDescription.PreviousYieldResidues = (previousYieldResidues / conversion);
                }
            }
        }

        private void InitCommonPenultimateDatas(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // All penultimate fields are cleared first, so when neither source is available they
            // stay null.
            fertiPlot.FertiPlotDescription.PenultimateCropId = null;
            fertiPlot.FertiPlotDescription.PenultimateYield = null;
            fertiPlot.FertiPlotDescription.PenultimateYieldUnitId = null;
            fertiPlot.FertiPlotDescription.PenultimateResiduesId = null;
            fertiPlot.FertiPlotDescription.PenultimateDestructionDate = null;
            fertiPlot.FertiPlotDescription.PenultimateYieldResidues = null;

            // A previous FertiPlot takes priority over the raw penultimate plot. Its
            // already-converted previous-season values are reused instead of being read and
            // converted again.
            if (initParams.PreviousFertiPlot != null)
            {
                InitCommonPenultimateFromFertiPlotDatas(fertiPlot, initParams);
            }
            else if (initParams.PenultimatePlot != null)
            {
                InitCommonPenultimateFromPlotDatas(fertiPlot, initParams);
            }
        }

        /// <summary>
        /// Shifts the previous FertiPlot's "previous" values one season back into this plot's
        /// "penultimate" slots. Yields here are copied as they are, because they were already
        /// converted when that FertiPlot was built.
        /// </summary>
        private static void InitCommonPenultimateFromFertiPlotDatas(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            fertiPlot.FertiPlotDescription.PenultimateCropId = initParams.PreviousFertiPlot.FertiPlotDescription.PreviousCropId;
            fertiPlot.FertiPlotDescription.PenultimateYield = initParams.PreviousFertiPlot.FertiPlotDescription.PreviousYield;
            fertiPlot.FertiPlotDescription.PenultimateYieldUnitId = initParams.PreviousFertiPlot.FertiPlotDescription.PreviousYieldUnitId;

            var nFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            var pFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotPResult.MainFormulaCode;
            var kFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotKResult.MainFormulaCode;
            // Residue data is carried back only for these N, P and K formula codes. For any other
            // code the residues id is forced to null, and the residue yield keeps the null set by
            // the reset.
            if (nFormulaCode == FertiMainFormulaCode.F_X_NF || nFormulaCode == FertiMainFormulaCode.F_X_PCN || nFormulaCode == FertiMainFormulaCode.F_X_LOR || nFormulaCode == FertiMainFormulaCode.F_X_MRA
                || pFormulaCode == FertiMainFormulaCode.F_X_P || pFormulaCode == FertiMainFormulaCode.F_X_Autre_F_P
                || kFormulaCode == FertiMainFormulaCode.F_X_K || kFormulaCode == FertiMainFormulaCode.F_X_Autre_F_K)
            {
                fertiPlot.FertiPlotDescription.PenultimateResiduesId = initParams.PreviousFertiPlot.FertiPlotDescription.PreviousResiduesId;
                fertiPlot.FertiPlotDescription.PenultimateYieldResidues = initParams.PreviousFertiPlot.FertiPlotDescription.PreviousYieldResidues;
            }
            else
            {
                fertiPlot.FertiPlotDescription.PenultimateResiduesId = null;
            }

            // PenultimatePlotId is copied whatever the formula code, so later lookups can still
            // identify the penultimate plot.
            fertiPlot.FertiPlotDescription.PenultimatePlotId = initParams.PreviousFertiPlot.FertiPlotDescription.PreviousPlotId;
        }

        private void InitCommonPenultimateFromPlotDatas(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            fertiPlot.FertiPlotDescription.PenultimateCropId = initParams.PenultimatePlot.PlotCrop.CropId;
            fertiPlot.FertiPlotDescription.PenultimateYieldUnitId = initParams.PenultimatePlot.PlotCrop.YieldUnitId;

            // Exists guarantees that the First call below finds the unit. A penultimate unit id
            // absent from the memorized units leaves PenultimateYield null.
            if (_penultimateYields.IsNotNullOrEmpty()
                && _penultimateYields.TryGetValue(initParams.PenultimatePlot.Id, out decimal? penultimateYield)
                && penultimateYield.HasValue
                && _memorizedUnits.Exists(item => item.Id == fertiPlot.FertiPlotDescription.PenultimateYieldUnitId))
            {
                var conversion = _memorizedUnits.First(item => item.Id == fertiPlot.FertiPlotDescription.PenultimateYieldUnitId).Conversion;
                // A zero or negative conversion skips the division and leaves the yield null.
                if (conversion > decimal.Zero)
                {
                    fertiPlot.FertiPlotDescription.PenultimateYield = (penultimateYield / conversion);
                }
            }

            fertiPlot.FertiPlotDescription.PenultimateResiduesId = initParams.PenultimatePlot.PlotCrop.ResiduesId;
            fertiPlot.FertiPlotDescription.PenultimatePlotId = initParams.PenultimatePlot.Id;

            // As for the previous season, residue yields are read only when the residues id is 3
            // and a raw value exists. Here the key is the penultimate plot's own Id.
            if (fertiPlot.FertiPlotDescription.PenultimateResiduesId.HasValue
                && fertiPlot.FertiPlotDescription.PenultimateResiduesId.Value == 3
                && _penultimateYieldResidues.IsNotNullOrEmpty()
                && _penultimateYieldResidues.TryGetValue(initParams.PenultimatePlot.Id, out decimal? penultimateYieldResidues)
                && penultimateYieldResidues.HasValue)
            {
                var conversion = GetUnitTonConversion();

                if (conversion.HasValue)
                {
                    fertiPlot.FertiPlotDescription.PenultimateYieldResidues = (penultimateYieldResidues / conversion);
                }
            }
        }

        private decimal? GetUnitTonConversion()
        {
            // The first unit whose symbol is "t" gives the divisor for residue yields. For
            // example, a raw residue value of 5 with a conversion of 1 stays 5.
            var unitT = _memorizedUnits.FirstOrDefault(item => item.Symbol == "t");
            if (unitT == null)
            {
                // A missing ton unit is traced together with the call stack rather than raised as
                // an error, and the method then returns null.
                var parameters = new TraceEventParameters();
                parameters.SetProperty("CallStack", CommonRule.GetPVCallStack());
                Diagnostics.Trace.TrackEvent("PV.InitFertiHistory.GetUnitTonConversion", parameters);
            }
            else
            {
                var conversion = unitT.Conversion;
                // A zero or negative conversion is also treated as unavailable, so callers never
                // divide by it.
                if (conversion > decimal.Zero)
                {
                    return conversion;
                }
            }

            return null; // No conversion
        }

        private void InitForN(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // All N-specific history, including destruction dates, meadow data, ten-year practices
            // and crop system, is set only when N is requested.
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.N))
            {
                return;
            }

            InitPreviousDatas(fertiPlot, initParams);
            InitPenultimateDatas(fertiPlot, initParams);
            InitAveragePracticeOf10Years(fertiPlot, initParams);
            InitCropSystem(fertiPlot, initParams);
        }

        private void InitPreviousDatas(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            var nFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            // The previous crop is resolved against the lookup crops using the PreviousCropId that
            // CommonInit set. No match gives null, which is passed on to the destruction-date
            // helper.
            var previousCrop = initParams.LookupCrops.FirstOrDefault(c => c.Id.Equals(fertiPlot.FertiPlotDescription.PreviousCropId));

            fertiPlot.FertiPlotDescription.PreviousDestructionDate = FertiInitHelperService.GetPreviousDestructionDate(initParams.PreviousPlot, fertiPlot.FertiPlotDescription.HarvestYearCode, previousCrop, nFormulaCode);
            // Meadow and undersown fields are cleared first, so formula codes outside the branch
            // below end up with all of them null.
            fertiPlot.FertiPlotDescription.PreviousPastureAgeGpId = null;
            fertiPlot.FertiPlotDescription.GBRETPreviousPastureAgeId = null;
            fertiPlot.FertiPlotDescription.PrevMeadowFarmingModeId = null;
            fertiPlot.FertiPlotDescription.GBRETPrevMeadowFarmingModeId = null;
            fertiPlot.FertiPlotDescription.PreviousMeadowKindId = null;
            fertiPlot.FertiPlotDescription.PreviousUndersownCropId = null;
            fertiPlot.FertiPlotDescription.PreviousUndersownCropGrowthLevelId = null;
            fertiPlot.FertiPlotDescription.PrevUndersownCropDestructDate = null;
            fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate = null;
            fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter = null;

            //Cas dérobée et CAU avec F + Pas d'historique (donc pas de FertiPlot par défaut) + OR = Pas de dérobée
            if (nFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW
                || nFormulaCode == FertiMainFormulaCode.F_X_CAUMSW
                || nFormulaCode == FertiMainFormulaCode.F_X_PCN
                || initParams.HasFarmStarAndNForGRENGCOrHNormandieNOColza)
            {
                // The undersown crop and its destruction date come from the raw undersown plot,
                // independently of whether a previous FertiPlot exists.
                if (initParams.PreviousUndersownPlot != null)
                {
                    fertiPlot.FertiPlotDescription.PreviousUndersownCropId = initParams.PreviousUndersownPlot.PlotCrop.CropId;
                    fertiPlot.FertiPlotDescription.PrevUndersownCropDestructDate = initParams.PreviousUndersownPlot.PlotCrop.DestructionDate;
                }

                if (initParams.PreviousFertiPlot != null)
                {
                    fertiPlot.FertiPlotDescription.PreviousUndersownCropGrowthLevelId = initParams.PreviousFertiPlot.FertiPlotDescription.UndersownCropGrowthLevelId;

                    // The N balance starting date is carried over only for the two CAU formula
                    // codes, not for PCN or the flag case.
                    if (nFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW || nFormulaCode == FertiMainFormulaCode.F_X_CAUMSW)
                    {
                        fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate = initParams.PreviousFertiPlot.FertiPlotDescription.NBalanceStartingDate;
                    }

                    if (nFormulaCode == FertiMainFormulaCode.F_X_PCN)
                    {
                        fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter = initParams.PreviousFertiPlot.FertiPlotDescription.FertiPlotNResult.RemainsAfterWinter;
                    }
                }
                else if (nFormulaCode == FertiMainFormulaCode.F_X_PCN)
                {
                    decimal? remainsAfterWinter = null;
                    if (fertiPlot.FertiPlotDescription.PreviousCropId != null && _previousDefaultRemainsAfterWinter.TryGetValue(fertiPlot.FertiPlotDescription.PreviousCropId.Value, out remainsAfterWinter))
                    {
                        fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter = remainsAfterWinter;
                    }
                }
            }
        }

        private void InitPenultimateDatas(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            var nFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            var penultimateCrop = initParams.LookupCrops.FirstOrDefault(c => c.Id.Equals(fertiPlot.FertiPlotDescription.PenultimateCropId));
            // The helper receives both the previous FertiPlot and the raw penultimate plot, so it
            // can fall back from one to the other.
            fertiPlot.FertiPlotDescription.PenultimateDestructionDate = FertiInitHelperService.GetPenultimateDestructionDate(initParams.PreviousFertiPlot, initParams.PenultimatePlot, penultimateCrop, nFormulaCode);

            // Meadow history is carried back from the previous FertiPlot unless the formula is
            // Forfaitaire. In that case all these fields are nulled in the else branch.
            if (initParams.PreviousFertiPlot != null && nFormulaCode != FertiMainFormulaCode.F_X_Forfaitaire)
            {
                fertiPlot.FertiPlotDescription.MeadowFarmingModeAppCoeffUseId = initParams.PreviousFertiPlot.FertiPlotDescription.MeadowFarmingModeAppCoeffUseId;
                fertiPlot.FertiPlotDescription.PenultMeadowFarmingModeId = initParams.PreviousFertiPlot.FertiPlotDescription.PrevMeadowFarmingModeId;

                LookupFertiListData penultLookupFertiListData = null;
                LookupFertiListData penultLookupFertiListDataRET = null;

                // The previous GBRET farming-mode id is looked up in the PrairieFarmingMode list.
                // The match is then found by Name in the GRET list, so the two lists must share
                // names.
                if (initParams.PreviousFertiPlot.FertiPlotDescription.GBRETPrevMeadowFarmingModeId.HasValue)
                {
                    var previousLookupFertiListData = _listResults[FertiListDataKind.PrairieFarmingMode]
                        .FirstOrDefault(item => item.Id == initParams.PreviousFertiPlot.FertiPlotDescription.GBRETPrevMeadowFarmingModeId.Value);

                    if (previousLookupFertiListData != null)
                    {
                        penultLookupFertiListDataRET = _listResults[FertiListDataKind.PrairieFarmingModeGRET]
                            .FirstOrDefault(item => item.Name == previousLookupFertiListData.Name);
                    }
                }

                // When no GRET match is found, GBRETPenultMeadowFarmingModeId is left as it was
                // before this call rather than being nulled.
                if (penultLookupFertiListDataRET != null)
                {
                    fertiPlot.FertiPlotDescription.GBRETPenultMeadowFarmingModeId = penultLookupFertiListDataRET.Id;
                }

                fertiPlot.FertiPlotDescription.PenultimateMeadowKindId = initParams.PreviousFertiPlot.FertiPlotDescription.PreviousMeadowKindId;

                if (initParams.PreviousFertiPlot.FertiPlotDescription.PreviousPastureAgeGpId.HasValue)
                {
                    // First requires the previous pasture-age group to exist in the PrairieAgeGP
                    // groups and a group with the same Name to exist in PrairieAgeGPRET. A missing
                    // match throws.
                    var previousLookupFertiGroup = _groupResults[FertiGroupKind.PrairieAgeGP]
                        .First(item => item.Id == initParams.PreviousFertiPlot.FertiPlotDescription.PreviousPastureAgeGpId.Value);

                    var penultLookupFertiGroup = _groupResults[FertiGroupKind.PrairieAgeGPRET].First(item => item.Name == previousLookupFertiGroup.Name);

                    fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId = penultLookupFertiGroup.Id;
                }
                else
                {
                    fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId = null;
                }

                // The GBRET pasture age is carried back only for GREN main formulas that are not
                // the GBRET prairie method. In every other case it is null.
                if (FertiMethodRule.IsGRENMainFormula(nFormulaCode) && !FertiMethodRule.IsGBRETPrairieMethod(nFormulaCode))
                {
                    fertiPlot.FertiPlotDescription.GBRETPenultimatePastureAgeId = initParams.PreviousFertiPlot.FertiPlotDescription.GBRETPreviousPastureAgeId;
                }
                else
                {
                    fertiPlot.FertiPlotDescription.GBRETPenultimatePastureAgeId = null;
                }
            }
            else
            {
                fertiPlot.FertiPlotDescription.MeadowFarmingModeAppCoeffUseId = null;
                fertiPlot.FertiPlotDescription.PenultMeadowFarmingModeId = null;
                fertiPlot.FertiPlotDescription.GBRETPenultMeadowFarmingModeId = null;
                fertiPlot.FertiPlotDescription.PenultimateMeadowKindId = null;
                fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId = null;
                fertiPlot.FertiPlotDescription.GBRETPenultimatePastureAgeId = null;
            }
        }

        private void InitCropSystem(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            var nFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            // Both crop-system ids are cleared first. LOR then receives the list default, and the
            // two GBRET codes receive the previous FertiPlot's value when there is one.
            fertiPlot.FertiPlotDescription.GBRETCropSystemId = null;
            fertiPlot.FertiPlotDescription.CropSystemId = null;

            /* LOR */
            if (nFormulaCode == FertiMainFormulaCode.F_X_LOR)
            {
                fertiPlot.FertiPlotDescription.CropSystemId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.CropSystem, _currentBr);
            }

            /* GRET */
            if (nFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC || nFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE)
            {
                if (initParams.PreviousFertiPlot != null)
                {
                    fertiPlot.FertiPlotDescription.GBRETCropSystemId = initParams.PreviousFertiPlot.FertiPlotDescription.GBRETCropSystemId;
                }
            }
        }

        private void InitAveragePracticeOf10Years(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // Starts from the list defaults, which a previous FertiPlot then overrides field by
            // field, and only where its value is non-empty.
            fertiPlot.FertiPlotDescription.ResiduesBurrying10YearsFreqId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.ResiduesBurrying10YearsFreq, _currentBr);
            fertiPlot.FertiPlotDescription.UndersownCrop10YearsFreqId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.UndersownCrop10YearsFreq, _currentBr);
            fertiPlot.FertiPlotDescription.MeadowDestrSince10Years = (short)0;

            if (initParams.PreviousFertiPlot != null)
            {
                if (!initParams.PreviousFertiPlot.FertiPlotDescription.ResiduesBurrying10YearsFreqId.IsNullOrEmpty())
                {
                    fertiPlot.FertiPlotDescription.ResiduesBurrying10YearsFreqId = initParams.PreviousFertiPlot.FertiPlotDescription.ResiduesBurrying10YearsFreqId;
                }

                if (!initParams.PreviousFertiPlot.FertiPlotDescription.UndersownCrop10YearsFreqId.IsNullOrEmpty())
                {
                    fertiPlot.FertiPlotDescription.UndersownCrop10YearsFreqId = initParams.PreviousFertiPlot.FertiPlotDescription.UndersownCrop10YearsFreqId;
                }

                // A null count on the previous FertiPlot becomes 0, the same value as the default
                // set above.
                fertiPlot.FertiPlotDescription.MeadowDestrSince10Years = initParams.PreviousFertiPlot.FertiPlotDescription.MeadowDestrSince10Years.GetValueOrDefault();
            }
        }

        private void InitForPKCaMg(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // The P/K/Ca/Mg step is skipped only when none of the four flags is set. Any one of
            // them is enough to run it.
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.P) && !initParams.ElementsToInitialize.HasFlag(FertiElements.K) && !initParams.ElementsToInitialize.HasFlag(FertiElements.Ca) && !initParams.ElementsToInitialize.HasFlag(FertiElements.Mg))
            {
                return;
            }

            // This step recomputes the previous residue yield from the GetData cache. It only runs
            // when a previous crop was set by CommonInit.
            if (!fertiPlot.FertiPlotDescription.PreviousCropId.IsNullOrEmpty())
            {
                if (fertiPlot.FertiPlotDescription.PreviousResiduesId.HasValue
                    && fertiPlot.FertiPlotDescription.PreviousResiduesId.Value == 3
                    && _previousYieldResidues != null)
                {
                    fertiPlot.FertiPlotDescription.PreviousYieldResidues = null;
                    decimal? previousYieldResidues = null;
                    // When no raw value exists for the plot, the out variable is null and the
                    // field ends up null. When the ton conversion is unavailable, the unconverted
                    // raw value is stored as-is.
                    if (fertiPlot.FertiPlotDescription.PreviousPlotId.HasValue && _previousYieldResidues.TryGetValue(key: fertiPlot.FertiPlotDescription.PreviousPlotId.Value, out previousYieldResidues))
                    {
                        var conversion = GetUnitTonConversion();

                        if (conversion.HasValue)
                        {
                            previousYieldResidues /= conversion;
                        }
                    }
                    fertiPlot.FertiPlotDescription.PreviousYieldResidues = previousYieldResidues;
                }
            }

            if (initParams.PreviousFertiPlot != null)
            {
                // The penultimate residue yield is taken from the previous FertiPlot's
                // already-converted previous value, but only when the penultimate residues id is
                // 3.
                if (fertiPlot.FertiPlotDescription.PenultimateResiduesId.HasValue
                    && fertiPlot.FertiPlotDescription.PenultimateResiduesId.Value == 3)
                {
                    fertiPlot.FertiPlotDescription.PenultimateYieldResidues = initParams.PreviousFertiPlot.FertiPlotDescription.PreviousYieldResidues;
                }
            }
        }

        internal static void InitForCa(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // The next crop comes from the previous FertiPlot's post-next crop when it has one.
            // Otherwise it comes from the plot's own crop, or is null when the plot or its crop is
            // missing.
            if (initParams.PreviousFertiPlot != null
                && initParams.PreviousFertiPlot.FertiPlotDescription.PostNextCropId != null)
            {
                fertiPlot.FertiPlotDescription.NextCropId = initParams.PreviousFertiPlot.FertiPlotDescription.PostNextCropId;
            }
            else
            {
                fertiPlot.FertiPlotDescription.NextCropId = initParams.Plot?.PlotCrop != null ? initParams.Plot.PlotCrop.NextCropId : null;
            }

            // The post-next crop is always cleared, so it is filled later rather than inherited.
            fertiPlot.FertiPlotDescription.PostNextCropId = null;
        }

        /// <summary>
        /// Met à null les dates de destructions antérieures/pantérieures à la campagne N-1 (2 ans)/N-2 (3 ans), si besoin
        /// </summary>
        /// <param name="fertiPlot"></param>
        public static void ResetInvalidateDates(FertiPlot fertiPlot)
        {
            // For harvest year Y, a previous destruction date is kept only from 1 September of Y-2
            // up to, but not including, 31 August of Y, as judged by IsLessThan and
            // IsGreaterThanOrEqualTo. A date outside that range is set to null.
            if (fertiPlot.FertiPlotDescription.PreviousDestructionDate != null)
            {
                var fromDate = new System.DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode - 2, 9, 1);
                var toDate = new System.DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode, 8, 31);

                if (fertiPlot.FertiPlotDescription.PreviousDestructionDate.IsLessThan(fromDate) || fertiPlot.FertiPlotDescription.PreviousDestructionDate.IsGreaterThanOrEqualTo(toDate))
                {
                    fertiPlot.FertiPlotDescription.PreviousDestructionDate = null;
                }
            }

            if (fertiPlot.FertiPlotDescription.PenultimateDestructionDate != null)
            {
                // The penultimate range is the same range shifted back one year, from 1 September
                // of Y-3 up to, but not including, 31 August of Y-1.
                var fromDate = new System.DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode - 3, 9, 1);
                var toDate = new System.DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode - 1, 8, 31);

                if (fertiPlot.FertiPlotDescription.PenultimateDestructionDate.IsLessThan(fromDate) || fertiPlot.FertiPlotDescription.PenultimateDestructionDate.IsGreaterThanOrEqualTo(toDate))
                {
                    fertiPlot.FertiPlotDescription.PenultimateDestructionDate = null;
                }
            }
        }

        #endregion
    }
}
