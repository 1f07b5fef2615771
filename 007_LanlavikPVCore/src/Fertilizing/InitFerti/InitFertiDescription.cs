/*
 * Fills a ferti plot's description (name, surface, soil, irrigation and element-specific settings)
 * from a source plot, the previous and penultimate ferti plots, list defaults and ferti engines.
 * GetData must run first: it sets the surface conversion factor that CommonInit divides by, and
 * that factor is zero until then. Execute(plot, params) then runs the common, irrigation, N, P and
 * CaO steps in that order and returns a fresh BusinessResult. Execute(plot, params, engine) runs
 * only the step matching the engine's element and fills soil depth, little stone content and
 * useful tank. Engine defaults are cached per department, soil kind and crop for the life of the
 * instance.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Engine.Fertilizing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.InitFerti
{
    /// <summary>
    /// Holds state across calls: the conversion factor from GetData and the three default caches,
    /// which are shared by every plot the same instance initializes.
    /// </summary>
    public class InitFertiDescription
    {
        /// <summary>
        /// Cache entry for the default useful tank of one department, soil kind and crop; Elements
        /// records which elements have already asked the engine.
        /// </summary>
        private sealed class UsefulTankDefaultDatas
        {
            public Guid DepartmentId { get; set; }
            public Guid? SoilKindId { get; set; }
            public Guid CropId { get; set; }
            /// <summary>
            /// Starts at -1, the retry marker, so a new entry always queries the engine the first
            /// time.
            /// </summary>
            public int? Value { get; set; } = -1;
            public FertiElements Elements { get; set; }
        }

        /// <summary>
        /// Cache entry for the default little stone content; Value starts null and Elements empty,
        /// so a new entry queries the engine on first use.
        /// </summary>
        private sealed class LittleStoneContentDefaultDatas
        {
            public Guid DepartmentId { get; set; }
            public Guid? SoilKindId { get; set; }
            public Guid CropId { get; set; }
            public decimal? Value { get; set; }
            public FertiElements Elements { get; set; }
        }

        /// <summary>
        /// Cache entry for the default soil depth, filled the same way as the little stone entry.
        /// </summary>
        private sealed class SoilDepthDefaultDatas
        {
            public Guid DepartmentId { get; set; }
            public Guid? SoilKindId { get; set; }
            public Guid CropId { get; set; }
            public decimal? Value { get; set; }
            public FertiElements Elements { get; set; }
        }

        /// <summary>
        /// Result object that each public entry point replaces; helper lookups report into it and
        /// it is what the method returns.
        /// </summary>
        private BusinessResult _currentBr;
        private readonly FertiListDataHelperService _fertiListDataHelperService;
        private readonly FertiInitHelperService _fertiInitHelperService;
        /// <summary>
        /// Divisor for plot surfaces; zero until GetData runs.
        /// </summary>
        private decimal _plotUnitConversionValue;

        /// <summary>
        /// Per-instance caches keyed by department id, soil kind id (which may be null) and crop
        /// id, searched linearly.
        /// </summary>
        private readonly List<UsefulTankDefaultDatas> _usefulTankDefaultDatas;
        private readonly List<LittleStoneContentDefaultDatas> _littleStoneContentDefaultDatas;
        private readonly List<SoilDepthDefaultDatas> _soilDepthDefaultDatas;

        public InitFertiDescription(FertiListDataHelperService fertiListDataHelperService, FertiInitHelperService fertiInitHelperService)
        {
            _fertiListDataHelperService = fertiListDataHelperService;
            _fertiInitHelperService = fertiInitHelperService;
            _usefulTankDefaultDatas = new List<UsefulTankDefaultDatas>();
            _littleStoneContentDefaultDatas = new List<LittleStoneContentDefaultDatas>();
            _soilDepthDefaultDatas = new List<SoilDepthDefaultDatas>();
        }

        /// <summary>
        /// Both services are left null, so only paths that do not call them can run on an instance
        /// built this way.
        /// </summary>
        public InitFertiDescription() : this(null, null) { }

        /// <summary>
        /// Resets the result and computes the surface conversion factor; call it before Execute.
        /// </summary>
        public BusinessResult GetData()
        {
            _currentBr = new BusinessResult();
            GetPlotUnitConversionValue();
            return _currentBr;
        }

        /// <summary>
        /// Factor = hectare unit conversion / plot surface unit conversion, each applied only when
        /// its unit is found. For example, hectare conversion 100 and surface unit conversion 1
        /// give 100, so a plot surface of 250 becomes 2.5.
        /// </summary>
        private void GetPlotUnitConversionValue()
        {
            var unitDescriptionInLookupTable = UnitHelperService.GetUnitByCode(UnitCodes.HectareGreatCedex.StringValueOf(), _currentBr);
            // Falls back to 1 so the division below and later surface divisions still have a
            // non-zero base when the hectare unit is missing.
            _plotUnitConversionValue = decimal.One;
            if (unitDescriptionInLookupTable != null)
            {
                _plotUnitConversionValue = unitDescriptionInLookupTable.Conversion;
            }

            // The out parameter replaces _currentBr, so GetData returns the result of this load
            // rather than the one passed to the hectare lookup.
            var surfaceUnitDescription = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.SurfaceUnit, null, out _currentBr);
            if (surfaceUnitDescription != null)
            {
                _plotUnitConversionValue /= surfaceUnitDescription.Conversion;
            }
        }

        /// <summary>
        /// Steps run in a fixed order on one fresh result; InitForP runs after InitForN and can
        /// overwrite the irrigation intakes that InitForN set.
        /// </summary>
        public BusinessResult Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams)
        {
            _currentBr = new BusinessResult();

            CommonInit(fertiPlot, initFertiPlotParams);

            InitializeIrrigation(fertiPlot, initFertiPlotParams);

            InitForN(fertiPlot, initFertiPlotParams);
            InitForP(fertiPlot, initFertiPlotParams);
            InitForCaO(fertiPlot, initFertiPlotParams);

            return _currentBr;
        }

        /// <summary>
        /// Does not reset _currentBr; each helper returns at once unless fertiEngine.FertiElement
        /// is its element, so exactly one of them does work per call.
        /// </summary>
        public void Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams, FertiEngineBase fertiEngine)
        {
            InitForNWithFertiEngine(fertiPlot, initFertiPlotParams, fertiEngine);
            InitForPWithFertiEngine(fertiPlot, fertiEngine);
            InitForSWithFertiEngine(fertiPlot, initFertiPlotParams, fertiEngine);
            InitForCaOWithFertiEngine(fertiPlot, initFertiPlotParams, fertiEngine);
        }

        /// <summary>
        /// Copies plot-level data when the source plot exists, otherwise only records a trace event
        /// with both ids.
        /// </summary>
        private void CommonInit(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            if (initParams.Plot != null)
            {
                // Cleared first so a stale previous plot id does not survive when the source has
                // an empty one.
                fertiPlot.FertiPlotDescription.PreviousPlotId = null;
                if (!GuidHelper.IsNullOrEmpty(initParams.Plot.PlotDescription.PreviousPlotId))
                {
                    fertiPlot.FertiPlotDescription.PreviousPlotId = initParams.Plot.PlotDescription.PreviousPlotId;
                }
            }
            else
            {
                TraceEventParameters traceParameters = new TraceEventParameters();
                traceParameters.SetProperty("FertiPlotId", fertiPlot.Id.ToString());
                traceParameters.SetProperty("PlotId", fertiPlot.FertiPlotDescription.PlotId.ToString());
                Trace.TrackEvent("PV.InitFertiDescription.CommonInit", traceParameters);
            }

            // The description is copied when N is requested or at expert level. In both cases
            // the copy is skipped when initParams.Plot is missing, whose absence is only traced
            // above.
            if (initParams.Plot != null && (initParams.ElementsToInitialize.HasFlag(FertiElements.N) || initParams.ServiceLevel == ServiceLevel.PV2eNivExpert))
            {
                // Surface is divided by the factor from GetData; with a factor of zero the decimal
                // division would throw.
                fertiPlot.FertiPlotDescription.Name = initParams.Plot.PlotDescription.Name;
                fertiPlot.FertiPlotDescription.Surface = initParams.Plot.PlotSurfaces.Surface / _plotUnitConversionValue;
                fertiPlot.FertiPlotDescription.IsSensitiveArea = initParams.Plot.PlotDescription.IsSensitiveArea;
                fertiPlot.FertiPlotDescription.PVPlotKind = EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Parcels.Plot.PVPlotKinds>(initParams.Plot.PlotCrop.PVPlotKindId.ToString(CultureInfo.InvariantCulture));
                // CityId must be set before the soil-kind fallbacks below, which look up defaults
                // by the city just copied and the plot's harvest year.
                fertiPlot.FertiPlotDescription.CityId = initParams.Plot.PlotDescription.CityId;

                // Expert level always refreshes the soil kind, taking the plot's own value or else
                // the city and year default; the Maxi branch below only fills a soil kind that is
                // still empty.
                if (initParams.ServiceLevel.HasFlag(ServiceLevel.PV2eNivExpert))
                {
                    if (initParams.Plot.PlotDescription.SoilKindId.HasValue)
                    {
                        fertiPlot.FertiPlotDescription.SoilKindId = initParams.Plot.PlotDescription.SoilKindId;
                    }
                    else
                    {
                        FertiDefaultValues fertiDefaultValues = _fertiInitHelperService.GetFertiDefaultValues(fertiPlot.FertiPlotDescription.CityId, fertiPlot.FertiPlotDescription.HarvestYearId);
                        // A missing default set leaves the soil kind null.
                        fertiPlot.FertiPlotDescription.SoilKindId = fertiDefaultValues?.SoilKindId;
                    }
                }
                else if (initParams.ServiceLevel.HasFlag(ServiceLevel.PV2_Maxi))
                {
                    if (!fertiPlot.FertiPlotDescription.SoilKindId.HasValue)
                    {
                        FertiDefaultValues fertiDefaultValues = _fertiInitHelperService.GetFertiDefaultValues(fertiPlot.FertiPlotDescription.CityId, fertiPlot.FertiPlotDescription.HarvestYearId);
                        fertiPlot.FertiPlotDescription.SoilKindId = fertiDefaultValues?.SoilKindId;
                    }
                }

                // Soil depth and little stone content mirror the previous ferti plot, nulls
                // included; a carried value later stops the engine defaults from replacing it.
                if (initParams.PreviousFertiPlot != null)
                {
                    if (initParams.PreviousFertiPlot.FertiPlotDescription.SoilDepth.HasValue)
                    {
                        fertiPlot.FertiPlotDescription.SoilDepth = initParams.PreviousFertiPlot.FertiPlotDescription.SoilDepth;
                    }
                    else
                    {
                        fertiPlot.FertiPlotDescription.SoilDepth = null;
                    }

                    if (initParams.PreviousFertiPlot.FertiPlotDescription.LittleStoneContent.HasValue)
                    {
                        fertiPlot.FertiPlotDescription.LittleStoneContent = initParams.PreviousFertiPlot.FertiPlotDescription.LittleStoneContent;
                    }
                    else
                    {
                        fertiPlot.FertiPlotDescription.LittleStoneContent = null;
                    }
                }

                // The copied plot starts unchecked and without compute-tool use.
                fertiPlot.FertiPlotDescription.IsChecked = false;
                fertiPlot.FertiPlotDescription.ComputeToolUse = false;
                fertiPlot.FertiPlotDescription.FertiPlotsGroup = initParams.Plot.PlotDescription.PlotsGroup;
            }
        }

        /// <summary>
        /// When initParams.Plot is missing, the plot is treated as not irrigated, regardless
        /// of which elements are requested.
        /// </summary>
        private static void InitializeIrrigation(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // Irrigated only when the plot has an irrigation kind id whose parsed enum value is
            // not None.
            if (initParams.Plot != null && initParams.Plot.PlotDescription.IrrigationKindId.HasValue && EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Parcels.Plot.IrrigationKind>(initParams.Plot.PlotDescription.IrrigationKindId.Value.ToString(CultureInfo.InvariantCulture)) != Lanlavik.PV.Common.Parcels.Plot.IrrigationKind.None)
            {
                fertiPlot.FertiPlotDescription.IsIrrigated = true;
            }
            else
            {
                fertiPlot.FertiPlotDescription.IsIrrigated = false;
            }

            // Quantities and concentrations always restart at zero; the N and P steps read these
            // fields only from the previous and penultimate plots.
            fertiPlot.FertiPlotDescription.IrrigationQuantity = 0;
            fertiPlot.FertiPlotDescription.IrrigationConcentrationNO3 = 0;
            fertiPlot.FertiPlotDescription.IrrigationConcentrationP2O5 = 0;
        }

        /// <summary>
        /// Runs only when N is among the requested elements; everything depends on the N main
        /// formula code.
        /// </summary>
        private void InitForN(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.N))
            {
                return;
            }

            fertiPlot.FertiPlotDescription.FertiPlotNResult.IrrigationIntakes = 0;
            var mainFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            // For these two formulas the past intakes are derived from each earlier plot's
            // irrigation quantity and NO3 concentration; when an earlier plot is missing, its
            // field keeps whatever it held.
            if (mainFormulaCode == FertiMainFormulaCode.F_X_NF || mainFormulaCode == FertiMainFormulaCode.F_X_PCN)
            {
                if (initParams.PreviousFertiPlot != null)
                {
                    fertiPlot.FertiPlotDescription.PreviousIrrigationIntakes = NFertilizingRule.ComputeIrrigationIntakesNO3(initParams.PreviousFertiPlot.FertiPlotDescription.IrrigationQuantity, initParams.PreviousFertiPlot.FertiPlotDescription.IrrigationConcentrationNO3);
                }

                if (initParams.PenultimateFertiPlot != null)
                {
                    fertiPlot.FertiPlotDescription.PenultimateIrrigationIntakes = NFertilizingRule.ComputeIrrigationIntakesNO3(initParams.PenultimateFertiPlot.FertiPlotDescription.IrrigationQuantity, initParams.PenultimateFertiPlot.FertiPlotDescription.IrrigationConcentrationNO3);
                }
            }

            if (mainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW)
            {
                // The list default is fetched before the check and is used only when the previous
                // plot has no non-empty value.
                Guid waterloggingDefaultId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.Waterlogging, _currentBr);
                if (initParams.PreviousFertiPlot != null && !GuidHelper.IsNullOrEmpty(initParams.PreviousFertiPlot.FertiPlotDescription.WaterloggingId))
                {
                    fertiPlot.FertiPlotDescription.WaterloggingId = initParams.PreviousFertiPlot.FertiPlotDescription.WaterloggingId;
                }
                else
                {
                    fertiPlot.FertiPlotDescription.WaterloggingId = waterloggingDefaultId;
                }

                Guid soilStructureDefaultId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.SoilStructure, _currentBr);
                if (initParams.PreviousFertiPlot != null && !GuidHelper.IsNullOrEmpty(initParams.PreviousFertiPlot.FertiPlotDescription.SoilStructureId))
                {
                    fertiPlot.FertiPlotDescription.SoilStructureId = initParams.PreviousFertiPlot.FertiPlotDescription.SoilStructureId;
                }
                else
                {
                    fertiPlot.FertiPlotDescription.SoilStructureId = soilStructureDefaultId;
                }
            }
            else
            {
                // Formulas other than this one clear both ids.
                fertiPlot.FertiPlotDescription.SoilStructureId = Guid.Empty;
                fertiPlot.FertiPlotDescription.WaterloggingId = Guid.Empty;
            }

            // The four regional soil characteristics are cleared for every formula and refilled
            // from the previous plot only for the prairie formula.
            fertiPlot.FertiPlotDescription.EastSoilCharacteristicsId = Guid.Empty;
            fertiPlot.FertiPlotDescription.CenterBourgogneSoilCharacteristicsId = Guid.Empty;
            fertiPlot.FertiPlotDescription.LorraineSoilCharacteristicsId = Guid.Empty;
            fertiPlot.FertiPlotDescription.MassifCentralSoilCharacteristicsId = Guid.Empty;
            if (mainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie && initParams.PreviousFertiPlot != null)
            {
                fertiPlot.FertiPlotDescription.EastSoilCharacteristicsId = initParams.PreviousFertiPlot.FertiPlotDescription.EastSoilCharacteristicsId;
                fertiPlot.FertiPlotDescription.CenterBourgogneSoilCharacteristicsId = initParams.PreviousFertiPlot.FertiPlotDescription.CenterBourgogneSoilCharacteristicsId;
                fertiPlot.FertiPlotDescription.LorraineSoilCharacteristicsId = initParams.PreviousFertiPlot.FertiPlotDescription.LorraineSoilCharacteristicsId;
                fertiPlot.FertiPlotDescription.MassifCentralSoilCharacteristicsId = initParams.PreviousFertiPlot.FertiPlotDescription.MassifCentralSoilCharacteristicsId;
            }
        }

        /// <summary>
        /// Runs only when P is requested; the formula code check ignores case.
        /// </summary>
        private static void InitForP(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.P))
            {
                return;
            }

            fertiPlot.FertiPlotDescription.FertiPlotPResult.IrrigationIntakes = 0;
            if (fertiPlot.FertiPlotDescription.FertiPlotPResult.MainFormulaCode.Equals(FertiMainFormulaCode.F_X_Autre_F_Inter_P, StringComparison.OrdinalIgnoreCase))
            {
                if (initParams.PreviousFertiPlot != null)
                {
                    // Writes the same intake fields as InitForN, using the P2O5 concentration, so
                    // when both formula branches apply these values are the ones that remain.
                    fertiPlot.FertiPlotDescription.PreviousIrrigationIntakes = PFertilizingRule.ComputeIrrigationIntakesP2O5(initParams.PreviousFertiPlot.FertiPlotDescription.IrrigationQuantity, initParams.PreviousFertiPlot.FertiPlotDescription.IrrigationConcentrationP2O5);
                }

                if (initParams.PenultimateFertiPlot != null)
                {
                    fertiPlot.FertiPlotDescription.PenultimateIrrigationIntakes = PFertilizingRule.ComputeIrrigationIntakesP2O5(initParams.PenultimateFertiPlot.FertiPlotDescription.IrrigationQuantity, initParams.PenultimateFertiPlot.FertiPlotDescription.IrrigationConcentrationP2O5);
                }
            }
        }

        /// <summary>
        /// The liming depth always resets to the list default; IsDrained is copied from the plot
        /// only for the F_X_CaO formula and stays false otherwise.
        /// </summary>
        private void InitForCaO(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.CaO))
            {
                return;
            }

            fertiPlot.FertiPlotDescription.LimingDepthId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.LimingDepth, _currentBr);
            fertiPlot.FertiPlotDescription.IsDrained = false;
            if (initParams.Plot != null && fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
            {
                fertiPlot.FertiPlotDescription.IsDrained = initParams.Plot.PlotDescription.IsDrained;
            }
        }

        /// <summary>
        /// Soil depth is defaulted for every N formula; little stone applies to F_X_NF and useful
        /// tank to F_X_PCN.
        /// </summary>
        private void InitForNWithFertiEngine(FertiPlot fertiPlot, InitFertiPlotParams initParams, FertiEngineBase fertiEngine)
        {
            if (fertiEngine.FertiElement != FertiElements.N)
            {
                return;
            }

            InitializeDefaultSoilDepth(fertiPlot, fertiEngine);
            if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF)
            {
                InitializeDefaultLittleStone(fertiPlot, fertiEngine);
            }
            else if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN)
            {
                // Unlike the CaO step, this call does not check for an existing useful tank, which
                // is overwritten by the previous plot's value or the default.
                InitializeDefaultUsefulTank(fertiPlot, initParams.PreviousFertiPlot, fertiEngine);
            }
        }

        private void InitForPWithFertiEngine(FertiPlot fertiPlot, FertiEngineBase fertiEngine)
        {
            if (fertiEngine.FertiElement != FertiElements.P)
            {
                return;
            }

            InitializeDefaultSoilDepth(fertiPlot, fertiEngine);
        }

        /// <summary>
        /// Like the N and PCN case, any current useful tank is replaced.
        /// </summary>
        private void InitForSWithFertiEngine(FertiPlot fertiPlot, InitFertiPlotParams initParams, FertiEngineBase fertiEngine)
        {
            if (fertiEngine.FertiElement != FertiElements.S)
            {
                return;
            }

            InitializeDefaultUsefulTank(fertiPlot, initParams.PreviousFertiPlot, fertiEngine);
        }

        private void InitForCaOWithFertiEngine(FertiPlot fertiPlot, InitFertiPlotParams initParams, FertiEngineBase fertiEngine)
        {
            if (fertiEngine.FertiElement != FertiElements.CaO)
            {
                return;
            }

            // Filled from the engine input only when absent; the engine value is multiplied by
            // 100, so 0.3 becomes 30.
            if (!fertiPlot.FertiPlotDescription.SamplingDepth.HasValue && fertiEngine.FertiEngineData.FertiEngineDataIn.SamplingDepth.Value != null)
            {
                fertiPlot.FertiPlotDescription.SamplingDepth = (decimal)fertiEngine.FertiEngineData.FertiEngineDataIn.SamplingDepth.Value * 100;
            }

            InitializeDefaultLittleStone(fertiPlot, fertiEngine);

            // An existing useful tank is kept here, unlike in the N and S steps.
            if (fertiPlot.FertiPlotDescription.UsefulTank.HasValue)
            {
                return;
            }

            InitializeDefaultUsefulTank(fertiPlot, initParams.PreviousFertiPlot, fertiEngine);
        }

        /// <summary>
        /// Leaves an existing soil depth untouched; otherwise takes the cached or engine-derived
        /// default for the engine's department, soil kind and crop.
        /// </summary>
        private void InitializeDefaultSoilDepth(FertiPlot fertiPlot, FertiEngineBase fertiEngine)
        {
            const int defaultSoilDepth = -1;

            if (fertiPlot.FertiPlotDescription.SoilDepth.HasValue)
            {
                return;
            }

            SoilDepthDefaultDatas soilDepthDefaultDatas = _soilDepthDefaultDatas.FirstOrDefault(d => d.DepartmentId == fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id && d.SoilKindId == fertiEngine.FertiEngineData.FertiEngineDataIn.SoilKind.Id && d.CropId == fertiEngine.FertiEngineData.FertiEngineDataIn.Crop.Id);
            if (soilDepthDefaultDatas is null)
            {
                soilDepthDefaultDatas = new SoilDepthDefaultDatas() { DepartmentId = fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id.Value, SoilKindId = fertiEngine.FertiEngineData.FertiEngineDataIn.SoilKind.Id, CropId = fertiEngine.FertiEngineData.FertiEngineDataIn.Crop.Id.Value };
                _soilDepthDefaultDatas.Add(soilDepthDefaultDatas);
            }

            // Queries the engine when the cached value is the -1 marker, or when it is null and
            // this element has not asked yet. A null result is therefore asked for once per
            // element, while a non-null value is reused by all elements.
            if (soilDepthDefaultDatas.Value == defaultSoilDepth || (soilDepthDefaultDatas.Value is null && !soilDepthDefaultDatas.Elements.HasFlag(fertiEngine.FertiElement)))
            {
                soilDepthDefaultDatas.Elements |= fertiEngine.FertiElement;
                // The reference lookup leaves its result in the engine input's SoilDepth, which is
                // read next and multiplied by 100, so 1.2 becomes 120.
                fertiEngine.GetReferenceValue("MaxSoilRootingDepth", fertiEngine.FertiEngineData);
                soilDepthDefaultDatas.Value = fertiEngine.FertiEngineData.FertiEngineDataIn.SoilDepth.Value != null ? (decimal)fertiEngine.FertiEngineData.FertiEngineDataIn.SoilDepth.Value * 100 : null;
            }

            fertiPlot.FertiPlotDescription.SoilDepth = soilDepthDefaultDatas.Value;
        }

        /// <summary>
        /// Skips when a content is already set or the plot has no soil kind id; the cache rules
        /// match those of the soil depth default.
        /// </summary>
        public void InitializeDefaultLittleStone(FertiPlot fertiPlot, FertiEngineBase fertiEngine)
        {
            const int defaultLittleStoneContent = -1;

            if (fertiPlot.FertiPlotDescription.LittleStoneContent.HasValue ||
                GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.SoilKindId))
            {
                return;
            }

            LittleStoneContentDefaultDatas littleStoneContentDefaultDatas = _littleStoneContentDefaultDatas.FirstOrDefault(d => d.DepartmentId == fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id && d.SoilKindId == fertiEngine.FertiEngineData.FertiEngineDataIn.SoilKind.Id && d.CropId == fertiEngine.FertiEngineData.FertiEngineDataIn.Crop.Id);
            if (littleStoneContentDefaultDatas is null)
            {
                littleStoneContentDefaultDatas = new LittleStoneContentDefaultDatas() { DepartmentId = fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id.Value, SoilKindId = fertiEngine.FertiEngineData.FertiEngineDataIn.SoilKind.Id, CropId = fertiEngine.FertiEngineData.FertiEngineDataIn.Crop.Id.Value };
                _littleStoneContentDefaultDatas.Add(littleStoneContentDefaultDatas);
            }

            if (littleStoneContentDefaultDatas.Value == defaultLittleStoneContent || (littleStoneContentDefaultDatas.Value is null && !littleStoneContentDefaultDatas.Elements.HasFlag(fertiEngine.FertiElement)))
            {
                littleStoneContentDefaultDatas.Elements |= fertiEngine.FertiElement;
                fertiEngine.GetReferenceValue("DefaultLittleStoneContent", fertiEngine.FertiEngineData);
                // Read from the engine output that the reference lookup fills, without scaling.
                littleStoneContentDefaultDatas.Value = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultLittleStoneContent;
            }

            fertiPlot.FertiPlotDescription.LittleStoneContent = littleStoneContentDefaultDatas.Value;
        }

        /// <summary>
        /// The previous plot's useful tank wins; only when it has none is the cached or engine
        /// default used, and the field is cleared first so a missing default leaves it null.
        /// </summary>
        public void InitializeDefaultUsefulTank(FertiPlot fertiPlot, FertiPlot previousFertiPlot, FertiEngineBase fertiEngine)
        {
            int? usefulTank = null;
            if (previousFertiPlot != null)
            {
                usefulTank = previousFertiPlot.FertiPlotDescription.UsefulTank;
            }

            fertiPlot.FertiPlotDescription.UsefulTank = null;
            if (usefulTank.HasValue)
            {
                fertiPlot.FertiPlotDescription.UsefulTank = usefulTank;
                return;
            }

            UsefulTankDefaultDatas usefulTankDefaultDatas = _usefulTankDefaultDatas.FirstOrDefault(d => d.DepartmentId == fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id && d.SoilKindId == fertiEngine.FertiEngineData.FertiEngineDataIn.SoilKind.Id && d.CropId == fertiEngine.FertiEngineData.FertiEngineDataIn.Crop.Id);
            if (usefulTankDefaultDatas is null)
            {
                usefulTankDefaultDatas = new UsefulTankDefaultDatas() { DepartmentId = fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id.Value, SoilKindId = fertiEngine.FertiEngineData.FertiEngineDataIn.SoilKind.Id, CropId = fertiEngine.FertiEngineData.FertiEngineDataIn.Crop.Id.Value };
                _usefulTankDefaultDatas.Add(usefulTankDefaultDatas);
            }

            // Same retry rule as the other defaults; a new entry starts at -1 and so always
            // queries.
            if (usefulTankDefaultDatas.Value == -1 || (usefulTankDefaultDatas.Value is null && !usefulTankDefaultDatas.Elements.HasFlag(fertiEngine.FertiElement)))
            {
                usefulTankDefaultDatas.Elements |= fertiEngine.FertiElement;
                fertiEngine.GetReferenceValue("DefaultUsefulTank", fertiEngine.FertiEngineData);
                // Scaled by 1000 and truncated toward zero by the int cast, so 0.1234 becomes 123.
                usefulTankDefaultDatas.Value = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultUsefulTank.HasValue ? (int)(fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultUsefulTank.Value * 1000) : null;
            }

            fertiPlot.FertiPlotDescription.UsefulTank = usefulTankDefaultDatas.Value;
        }
    }
}
