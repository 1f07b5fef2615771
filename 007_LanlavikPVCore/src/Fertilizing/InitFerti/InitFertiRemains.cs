/*
 * Sets up the nitrogen residue fields of a FertiPlot's description, choosing from the plot's main
 * N formula code which fields to clear, which to default from list data and which to fetch from
 * the engine. Each Execute call creates a new BusinessResult in _currentBr, passes it to every
 * list-data lookup made during that call, and returns it. The overload without an engine runs only
 * when N is flagged in ElementsToInitialize, and it mostly resets remains inputs. The engine
 * overload runs only when the engine's element is N. It fills the analysis date, previous
 * irrigation, previously mineralized nitrogen and rainfall sums, and hands CAUCAPSW-specific
 * defaults to InitCAUCAPSW and, for winter cereals, to InitFertiCrop.
 */
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing.InitFerti {

    public class InitFertiRemains {

        /// <summary>
        /// Replaced at the start of each Execute, so the result returned covers only that call; it
        /// is passed to every list-data lookup and to InitFertiCrop during the call.
        /// </summary>
        private BusinessResult _currentBr;

        private readonly FertiListDataHelperService _fertiListDataHelperService;
        private readonly FertiGroupDataHelperService _fertiGroupDataHelperService;
        private readonly FertiInitHelperService _fertiInitHelperService;
        /// <summary>
        /// Used as a Waterlogging list code in InitCAUCAPSW when its counter exceeds 1; the two
        /// constants below are MarchCropCondition list codes that InitCAUCAPSW chooses between.
        /// </summary>
        private const string _largeExcessWaterLogging = "LARGEEXCESSOFWATER";
        private const string _mediumMarchCropState = "MEDIUM";
        private const string _poorMarchCropState = "POOR";

        public InitFertiRemains(FertiListDataHelperService fertiListDataHelperService, FertiGroupDataHelperService fertiGroupDataHelperService, FertiInitHelperService fertiInitHelperService) {
            _fertiListDataHelperService = fertiListDataHelperService;
            _fertiInitHelperService = fertiInitHelperService;
            _fertiGroupDataHelperService = fertiGroupDataHelperService;
        }

        /// <summary>
        /// Leaves the list-data and group services null, so it suits only paths that never use
        /// them; the NF branch of the flag-based InitForN and InitCAUCAPSW both call the list-data
        /// service.
        /// </summary>
        public InitFertiRemains(FertiInitHelperService fertiInitHelperService) : this(null, null, fertiInitHelperService) {
        }

        /// <summary>
        /// Initialize the fertiPlot parameters for the N
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="initFertiPlotParams"></param>
        /// <returns>The result of the initialization of the fertiPlot parameters</returns>
        public BusinessResult Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams) {
            _currentBr = new BusinessResult();

            InitForN(fertiPlot, initFertiPlotParams);
            return _currentBr;
        }

        /// <summary>
        /// Initialize the fertiPlot parameters for the N
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="initFertiPlotParams"></param>
        /// <param name="fertiEngine"></param>
        /// <returns>The result of the initialization of the fertiPlot parameters</returns>
        public BusinessResult Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams, FertiEngineBase fertiEngine) {
            _currentBr = new BusinessResult();

            InitForN(fertiPlot, initFertiPlotParams, fertiEngine);
            return _currentBr;
        }

        /// <summary>
        /// Check whether fertiPlot parameters should be initialized
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="initParams"></param>
        private void InitForN(FertiPlot fertiPlot, InitFertiPlotParams initParams) {
            // Tests the requested-element flags, unlike the engine overload, which tests the
            // engine's own element.
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.N))
                return;

            string mainMethodCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            // Cleared for every formula code once N is requested; the remains source kind is reset
            // to NotFound too, and only the eight codes below raise it.
            fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen = null;

            fertiPlot.FertiPlotDescription.RemainsDataSourceKind = FertiDataSourceKind.NotFound;

            if (mainMethodCode == FertiMainFormulaCode.F_X_CAUCAPSW || mainMethodCode == FertiMainFormulaCode.F_X_CAUMSW || mainMethodCode == FertiMainFormulaCode.F_X_NF
                || mainMethodCode == FertiMainFormulaCode.F_X_PCN || mainMethodCode == FertiMainFormulaCode.F_X_MRA
                || mainMethodCode == FertiMainFormulaCode.F_X_GBRET_GC || mainMethodCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST || mainMethodCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE) {
                // RefTable is the default for the eight codes, and GBRET_LEGINDUST and GBRET_GC
                // then override it to EditableField, so these two assignments must stay in this
                // order.
                fertiPlot.FertiPlotDescription.RemainsDataSourceKind = FertiDataSourceKind.RefTable;

                if (mainMethodCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST || mainMethodCode == FertiMainFormulaCode.F_X_GBRET_GC)
                    fertiPlot.FertiPlotDescription.RemainsDataSourceKind = FertiDataSourceKind.EditableField;

                // Drops the estimated remains and the input remains of every horizon for the eight
                // codes, so no earlier values feed the calculation.
                fertiPlot.FertiPlotDescription.EstimatedRemains = null;
                fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon1 = null;
                fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon2 = null;
                fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon1 = null;
                fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon2 = null;
                fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon3 = null;
                fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon4 = null;

                // Only NF gets the WinterPluviometry list default; the other seven codes have the
                // field cleared.
                if (mainMethodCode == FertiMainFormulaCode.F_X_NF)
                    fertiPlot.FertiPlotDescription.WinterPluviometryId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.WinterPluviometry, _currentBr);
                else
                    fertiPlot.FertiPlotDescription.WinterPluviometryId = null;

                // Zeroed for CAUMSW here, while the engine overload sets the same field to the
                // October-April rainfall sum instead.
                if (mainMethodCode == FertiMainFormulaCode.F_X_CAUMSW)
                    fertiPlot.FertiPlotDescription.FieldOctoberAprilPluvio = 0;
            }
        }

        /// <summary>
        /// Initialize the fertiPlot parameters for the N
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="initParams"></param>
        /// <param name="fertiEngine"></param>
        private void InitForN(FertiPlot fertiPlot, InitFertiPlotParams initParams, FertiEngineBase fertiEngine) {
            // Compares the engine's single element with N, so this runs for an N engine whatever
            // ElementsToInitialize holds.
            if (fertiEngine.FertiElement != FertiElements.N)
                return;

            string mainMethodCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            // The date comes from the engine's RemainsDateRef variable; the three fields after it
            // are reset for every code, so only CAUMSW and CAUCAPSW can set them again below.
            fertiPlot.FertiPlotDescription.ResiduAnalysisDate = InitResiduAnalysisDate(fertiEngine);
            fertiPlot.FertiPlotDescription.PreviousClimaticConditionsId = null;
            fertiPlot.FertiPlotDescription.IsIrrigatedPrevious = false;
            fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen = null;

            if (mainMethodCode == FertiMainFormulaCode.F_X_CAUMSW || mainMethodCode == FertiMainFormulaCode.F_X_CAUCAPSW)
            {
                // IsIrrigatedPrevious runs first and may copy the previous plot's irrigation flag;
                // the mineralized nitrogen is then fetched with the climatic-conditions fallback
                // enabled.
                InitIsIrrigatedPrevious(fertiPlot, initParams, fertiEngine);
                InitPreviousMineralizedNitrogen(fertiPlot, fertiEngine, true);
            }

            if (mainMethodCode == FertiMainFormulaCode.F_X_CAUMSW)
                fertiPlot.FertiPlotDescription.FieldOctoberAprilPluvio = FertilizingRule.SumPluvioOctoberToApril(fertiPlot.FertiPlotDescription.FertiPlotPluvio);
            else
                fertiPlot.FertiPlotDescription.FieldOctoberAprilPluvio = null;

            if (mainMethodCode == FertiMainFormulaCode.F_X_CAUCAPSW) {
                // InitCAUCAPSW sets FieldOctoberFebruaryPluvio itself; every other code clears it.
                InitCAUCAPSW(fertiPlot, initParams);
            }
            else
                fertiPlot.FertiPlotDescription.FieldOctoberFebruaryPluvio = null;
        }

        internal static void InitIsIrrigatedPrevious(FertiPlot fertiPlot, InitFertiPlotParams initParams, FertiEngineBase fertiEngine)
        {
            // Only departments accepted by IsOccitanieDprt take the previous plot's flag;
            // elsewhere IsIrrigatedPrevious keeps its current value, which InitForN sets to false
            // beforehand.
            if (!NFertilizingRule.IsOccitanieDprt(fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Value.ToString()))
                return;

            // The null-conditional chain yields false when there is no previous plot, no
            // description or no IsIrrigated value, so Value below is read only when a value is
            // present.
            bool isIrrigatedSetInPreviousFertiPlot = initParams.PreviousFertiPlot?.FertiPlotDescription?.IsIrrigated != null;

            if (!isIrrigatedSetInPreviousFertiPlot)
                return;

            fertiPlot.FertiPlotDescription.IsIrrigatedPrevious = initParams.PreviousFertiPlot.FertiPlotDescription.IsIrrigated.Value;
        }

        /// <summary>
        /// Initialize the previously mineralized nitrogen.
        /// Note that this initialization depends on the formula (F_X_CAUCAPSW and F_X_CAUMSW)
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="fertiEngine"></param>
        /// <param name="doInitByPreviousClimaticConditions"></param>
        public void InitPreviousMineralizedNitrogen(FertiPlot fertiPlot, FertiEngineBase fertiEngine, bool doInitByPreviousClimaticConditions) {
            if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_CAUCAPSW &&
                fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_CAUMSW) {
                return;
            }

            // In IsOccitanieDprt departments the engine reference by soil and irrigation status is
            // always used, and doInitByPreviousClimaticConditions is ignored.
            if (NFertilizingRule.IsOccitanieDprt(fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Value.ToString())) {
                fertiEngine.GetReferenceValue("RefPrevMineralizedNBySoilAndIrrigStatus", fertiEngine.FertiEngineData);
                fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen = fertiEngine.FertiEngineData.FertiEngineDataOut.RefPrevMineralizedNBySoilAndIrrigStatus;
            }
            else {
                // With the flag false outside those departments, the field is left as it was;
                // InitForN clears it to null before calling here.
                if (doInitByPreviousClimaticConditions) {
                    // Local defaults by city and harvest year win when they carry a value;
                    // otherwise the engine computes ReferentialPreviousMineralizedNitrogen into
                    // FertiEngineDataOut and it is copied from there.
                    var refValues = _fertiInitHelperService.GetFertiDefaultValues(fertiPlot.FertiPlotDescription.CityId, fertiPlot.FertiPlotDescription.HarvestYearId);
                    
                    if (refValues != null && refValues.PreviousMineralizedNitrogen != null)
                        fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen = refValues.PreviousMineralizedNitrogen;
                    else {
                        fertiEngine.GetReferenceValue("ReferentialPreviousMineralizedNitrogen", fertiEngine.FertiEngineData);
                        fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen =
                            fertiEngine.FertiEngineData.FertiEngineDataOut.ReferentialPreviousMineralizedNitrogen;
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the DateMesSols parameter, alias ResiduAnalysisDate in newFerti
        /// </summary>
        /// <param name="fertiEngine"></param>
        /// <returns>The date measure of soils</returns>
        public static DateTime? InitResiduAnalysisDate(FertiEngineBase fertiEngine) {
            // Asks the engine to evaluate only the RemainsDateRef variable for N into
            // FertiEngineDataOut, then reads it back; the date returned may be null.
            fertiEngine.GetFertiVariable(fertiEngine.FertiEngineData, FertiElements.N, new List<string> { "RemainsDateRef" });
            return fertiEngine.FertiEngineData.FertiEngineDataOut.RemainsDateRef;
        }

        /// <summary>
        /// Initialize the variable for F_X_CAUCAPSW
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="initParams"></param>
        private void InitCAUCAPSW(FertiPlot fertiPlot, InitFertiPlotParams initParams) {
            // Sums FertiPlotPluvio as it stands, like the October-April sum in InitForN.
            fertiPlot.FertiPlotDescription.FieldOctoberFebruaryPluvio = FertilizingRule.SumPluvioOctoberToFebruary(fertiPlot.FertiPlotDescription.FertiPlotPluvio);

            Lanlavik.PV.Common.List.Crop.LookupCrop previousCrop = null;

            // IsWheatOnWheat falls to 0 when there is no previous crop id, when LookupCrops has no
            // match for it, or when there is no main crop.
            if (!GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.PreviousCropId))
                previousCrop = initParams.LookupCrops.Find(c => c.Id.Equals(fertiPlot.FertiPlotDescription.PreviousCropId));

            if (previousCrop != null && initParams.MainLookupCrop != null) {
                fertiPlot.FertiPlotDescription.IsWheatOnWheat = FertilizingRule.IsWheatOnWheat(initParams.MainLookupCrop.FertiCropCode, previousCrop.FertiCropCode);
            } else {
                fertiPlot.FertiPlotDescription.IsWheatOnWheat = 0;
            }

            Guid largeExcessWaterLoggingId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.SoilStructure, _currentBr);
            Guid noWaterloggingId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.Waterlogging, _currentBr);
            // The counter ranges from 1 to 3, with one point each for IsWheatOnWheat being 0 and
            // for the soil structure equalling the SoilStructure default. For example,
            // IsWheatOnWheat 1 with another structure stays at 1, and IsWheatOnWheat 0 with
            // another structure reaches 2.
            int nbLargeExcessWaterLogging = 1;

            if (fertiPlot.FertiPlotDescription.IsWheatOnWheat == 0)
                nbLargeExcessWaterLogging++;

            if (fertiPlot.FertiPlotDescription.SoilStructureId == largeExcessWaterLoggingId) {
                nbLargeExcessWaterLogging++;
            }

            Guid defaultSoilStructureId = Guid.Empty;

            // The LARGEEXCESSOFWATER waterlogging id is fetched only when the counter exceeds 1;
            // at 1 the counter test below picks POOR anyway, so the unfetched value never decides
            // the outcome.
            if (nbLargeExcessWaterLogging > 1) {
                defaultSoilStructureId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.Waterlogging, _largeExcessWaterLogging, _currentBr);
            }

            // Only all three conditions together (IsWheatOnWheat 0, default structure, default
            // waterlogging) give the default March crop state.
            if (fertiPlot.FertiPlotDescription.IsWheatOnWheat == 0                                             //blé sur blé
                && fertiPlot.FertiPlotDescription.SoilStructureId == largeExcessWaterLoggingId                  //structure=structure
                && fertiPlot.FertiPlotDescription.WaterloggingId == noWaterloggingId) {                         //Hydromorphie=Pas d'hydromorphie
                fertiPlot.FertiPlotDescription.MarchCropStateId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.MarchCropCondition, _currentBr);
            }
            else {
                // Otherwise the result is POOR when the waterlogging is LARGEEXCESSOFWATER or the
                // counter is 1, and MEDIUM in the remaining cases. For example, IsWheatOnWheat 0
                // with the default structure and LARGEEXCESSOFWATER waterlogging gives counter 3
                // and POOR. IsWheatOnWheat 0 with another structure and non-LARGEEXCESSOFWATER
                // waterlogging gives counter 2 and MEDIUM.
                if (fertiPlot.FertiPlotDescription.WaterloggingId == defaultSoilStructureId
                    || nbLargeExcessWaterLogging < 2)
                    fertiPlot.FertiPlotDescription.MarchCropStateId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MarchCropCondition,
                        _poorMarchCropState, _currentBr);
                else
                    fertiPlot.FertiPlotDescription.MarchCropStateId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MarchCropCondition,
                        _mediumMarchCropState, _currentBr);
            }

            // A winter cereal main crop gets an editable N balance start field. Its default is
            // filled by a new InitFertiCrop built from this instance's services, which reports
            // into the same _currentBr.
            if (initParams.MainLookupCrop != null && FertiDataCode.WinterCerealCodes.Contains(initParams.MainLookupCrop.FertiCropCode)) {
                fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind = FertiDataSourceKind.EditableField;
                new InitFertiCrop(_fertiListDataHelperService, _fertiGroupDataHelperService, _fertiInitHelperService).InitDefaultDataNBalanceStartAbs(fertiPlot, _currentBr);
            }
        }
    }
}
