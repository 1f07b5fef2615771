/*
 * Prepares a fertilization plot's soil description before a calculation by clearing, defaulting
 * and filling its soil analysis values. The static Execute runs a shared step that picks where the
 * soil data comes from, then clears the fields of each element flagged for initialization. The
 * instance Execute is run with a calculation engine and fills soil data only when that engine's
 * element is the one GetElementToInitSoilAnalysisData picks. In that case it writes engine
 * defaults, then overlays either a realised analysis loaded from storage or last year's plot
 * values. Defaults are cached per department and soil kind inside the instance, and the units
 * given to the constructor drive every unit lookup and conversion.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.InitFerti;

/// <summary>
/// Holds the unit list and a default-value cache, so one instance can be reused across plots; the
/// cache then saves repeated reference lookups for the same department and soil kind.
/// </summary>
public class InitFertiAnalysis
{
    #region constructors

    /// <summary>
    /// The unit collection must contain a unit whose symbol is "%" before a realised analysis is
    /// read, because InitDataRealizedSoilAnalysis looks it up with First, which throws when nothing
    /// matches.
    /// </summary>
    public InitFertiAnalysis(UnitCollection memorizedUnits)
    {
        _memorizedUnits = memorizedUnits;
        _defaultDatas = new List<DefaultDatas>();
    }

    #endregion

    /// <summary>
    /// Runs the source selection first, because it sets SoilAnalysisDataSourceKind and
    /// SoilAnalysisId, which the soil data step later reads. The four element steps then touch
    /// separate fields, so their order among themselves does not change the result.
    /// </summary>
    public static void Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams)
    {
        CommonInit(fertiPlot, initFertiPlotParams);
        InitForN(fertiPlot, initFertiPlotParams);
        InitForP(fertiPlot, initFertiPlotParams);
        InitForK(fertiPlot, initFertiPlotParams);
        InitForMg(fertiPlot, initFertiPlotParams);
    }

    /// <summary>
    /// Returns an empty BusinessResult when the engine's element is not the chosen one, so callers
    /// can merge the result from every engine without checking which one did the work.
    /// </summary>
    public BusinessResult Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams, FertiEngineBase fertiEngine)
    {
        BusinessResult business = new BusinessResult();

        FertiElements fertiElementOfSoilAnalysis = GetElementToInitSoilAnalysisData(fertiPlot);
        // GetElementToInitSoilAnalysisData returns Na when the N formula is F_X_Autre_F and N
        // otherwise, so exactly one element value triggers the soil data initialization for a
        // given plot.
        if (fertiEngine.FertiElement == fertiElementOfSoilAnalysis)
        {
            // The previous plot may be null here; InitLastYearDataEstimatedSoilAnalysis then loads
            // it itself when it needs it.
            InitSoilAnalysisData(fertiPlot, initFertiPlotParams.PreviousFertiPlot, fertiEngine, business);
        }

        return business;
    }

    #region private methods

    /// <summary>
    /// Initialisation particulière au départ en début de calcul sur la parcelle du parcellaire.
    /// </summary>
    /// <param name="fertiPlot"></param>
    private static void CommonInit(FertiPlot fertiPlot, InitFertiPlotParams initParams)
    {
        // The data source is chosen only when N is being initialized or the service level is
        // BookLette; otherwise the source kind and analysis id from an earlier run are kept as
        // they are.
        if (initParams.ElementsToInitialize.HasFlag(FertiElements.N) || initParams.ServiceLevel == ServiceLevel.BookLette)
        {
            fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind = FertiDataSourceKind.DefaultSoil1_10000;
            fertiPlot.FertiPlotDescription.SoilAnalysisId = null;

            //Test si ilot à une analyse de sol affectée
            if (initParams.Plot != null && initParams.Plot.PlotDescription.SoilAnalysisId != null && initParams.SoilAnalysis != null)
            {
                fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind = FertiDataSourceKind.SoilAnalysisRealised;
                fertiPlot.FertiPlotDescription.SoilAnalysisId = initParams.SoilAnalysis.Id;
            }
            else
            {
                fertiPlot.FertiPlotDescription.SoilAnalysisId = null;
                // With this P formula the source is marked as realised while the id stays null.
                // InitDataRealizedSoilAnalysis then returns early because the id is empty, and the
                // last-year step skips too because the kind is not EnrichmentFacts, so only the
                // engine defaults remain.
                if (fertiPlot.FertiPlotDescription.FertiPlotPResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F_Inter_P)
                {
                    fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind = FertiDataSourceKind.SoilAnalysisRealised;
                    return;
                }

                // EnrichmentFacts is the only source kind that lets
                // InitLastYearDataEstimatedSoilAnalysis copy last year's values onto this plot.
                fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind = FertiDataSourceKind.EnrichmentFacts;
            }
        }
    }

    private static void InitForN(FertiPlot fertiPlot, InitFertiPlotParams initParams)
    {
        if (!initParams.ElementsToInitialize.HasFlag(FertiElements.N))
        {
            return;
        }

        // Clears the texture, carbonate, organic, pH, CEC and depth values, so the soil data step
        // later refills them from defaults, an analysis or last year instead of reusing stale
        // numbers.
        fertiPlot.FertiPlotDescription.ClayContent = null;
        fertiPlot.FertiPlotDescription.TotalCaCO3Content = null;
        fertiPlot.FertiPlotDescription.OrganicMatter = null;
        fertiPlot.FertiPlotDescription.TotalCarbon = null;
        fertiPlot.FertiPlotDescription.CNRatio = null;
        fertiPlot.FertiPlotDescription.CEC = null;
        fertiPlot.FertiPlotDescription.H2OpH = null;
        fertiPlot.FertiPlotDescription.FineSilt = null;
        fertiPlot.FertiPlotDescription.CoarseSilt = null;
        fertiPlot.FertiPlotDescription.FineSand = null;
        fertiPlot.FertiPlotDescription.CoarseSand = null;
        fertiPlot.FertiPlotDescription.SamplingDepth = null;
    }

    private static void InitForP(FertiPlot fertiPlot, InitFertiPlotParams initParams)
    {
        if (!initParams.ElementsToInitialize.HasFlag(FertiElements.P))
        {
            return;
        }

        // Under BookLette the P2O5 content, its unit and its analysis kind are cleared together,
        // so no unit id is left without a value. At other service levels the existing P values are
        // kept.
        if (initParams.ServiceLevel == ServiceLevel.BookLette)
        {
            fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId = null;
            fertiPlot.FertiPlotDescription.P2O5SoilContent = null;
            fertiPlot.FertiPlotDescription.P2O5AnalysisKindId = null;
        }
    }

    private static void InitForK(FertiPlot fertiPlot, InitFertiPlotParams initParams)
    {
        if (!initParams.ElementsToInitialize.HasFlag(FertiElements.K))
        {
            return;
        }

        // Clears the K2O content and its unit together, and only under BookLette, following the
        // same rule as the P step.
        if (initParams.ServiceLevel == ServiceLevel.BookLette)
        {
            fertiPlot.FertiPlotDescription.K2OSoilContentUnitId = null;
            fertiPlot.FertiPlotDescription.K2OSoilContent = null;
        }
    }

    private static void InitForMg(FertiPlot fertiPlot, InitFertiPlotParams initParams)
    {
        if (!initParams.ElementsToInitialize.HasFlag(FertiElements.Mg))
        {
            return;
        }

        // Clears the MgO content and its unit together, and only under BookLette, following the
        // same rule as the P and K steps.
        if (initParams.ServiceLevel == ServiceLevel.BookLette)
        {
            fertiPlot.FertiPlotDescription.MgOSoilContentUnitId = null;
            fertiPlot.FertiPlotDescription.MgOSoilContent = null;
        }
    }

    /// <summary>
    /// A null businessResult is replaced locally, so merges still work, but the caller then never
    /// sees them. The order of the steps matters: defaults are written first, a realised analysis
    /// overwrites them, and last-year values are applied only after a successful load. Since the
    /// realised step needs SoilAnalysisRealised and the last-year step needs EnrichmentFacts, at
    /// most one of the two overlays applies on a call.
    /// </summary>
    internal void InitSoilAnalysisData(FertiPlot fertiPlot, FertiPlot previousFertiPlot, FertiEngineBase fertiEngine, BusinessResult businessResult)
    {
        businessResult ??= new BusinessResult();

        // International plots skip the engine defaults and the last-year copy entirely. Every soil
        // field is cleared first, so any field the loaded analysis lacks stays null instead of
        // keeping an old value.
        if (FertiMethodRule.IsInternationalFertiPlot(fertiPlot.FertiPlotDescription))
        {
            ResetSoilAnalysisData(fertiPlot);
            businessResult.Merge(InitDataRealizedSoilAnalysis(fertiPlot));
            return;
        }

        // When the N and CaO formulas and the unknown-method cause say soil data is not available,
        // the plot's soil fields are left untouched and the result stays empty.
        if (!FertiDataAvailableHelper.IsSoilAnalysisDatasAvailable(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode,
            fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode, fertiPlot.FertiPlotDescription.UnknownMethodCause))
            return;

        InitDefaultDataEstimatedSoilAnalysis(fertiPlot, fertiEngine);
        businessResult.Merge(InitDataRealizedSoilAnalysis(fertiPlot));
        if (businessResult.IsSuccess)
        {
            businessResult.Merge(InitLastYearDataEstimatedSoilAnalysis(fertiPlot, previousFertiPlot));
        }
    }

    public static FertiElements GetElementToInitSoilAnalysisData(FertiPlot fertiPlot)
    {
        if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F)
        {
            return FertiElements.Na;
        }
        return FertiElements.N;
    }

    /// <summary>
    /// Clears every soil value, including the P2O5, K2O and MgO contents with their unit and kind
    /// ids and the analysis date, so the plot carries no soil data at all.
    /// </summary>
    private static void ResetSoilAnalysisData(FertiPlot fertiPlot)
    {
        fertiPlot.FertiPlotDescription.TotalCaCO3Content = null;
        fertiPlot.FertiPlotDescription.OrganicMatter = null;
        fertiPlot.FertiPlotDescription.TotalCarbon = null;
        fertiPlot.FertiPlotDescription.CNRatio = null;
        fertiPlot.FertiPlotDescription.H2OpH = null;
        fertiPlot.FertiPlotDescription.CEC = null;
        fertiPlot.FertiPlotDescription.SamplingDepth = null;
        fertiPlot.FertiPlotDescription.SoilAnalysisDate = null;
        fertiPlot.FertiPlotDescription.ClayContent = null;
        fertiPlot.FertiPlotDescription.FineSilt = null;
        fertiPlot.FertiPlotDescription.CoarseSilt = null;
        fertiPlot.FertiPlotDescription.FineSand = null;
        fertiPlot.FertiPlotDescription.CoarseSand = null;
        fertiPlot.FertiPlotDescription.P2O5SoilContent = null;
        fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId = null;
        fertiPlot.FertiPlotDescription.P2O5AnalysisKindId = null;
        fertiPlot.FertiPlotDescription.K2OSoilContent = null;
        fertiPlot.FertiPlotDescription.K2OSoilContentUnitId = null;
        fertiPlot.FertiPlotDescription.MgOSoilContent = null;
        fertiPlot.FertiPlotDescription.MgOSoilContentUnitId = null;
    }

    /// <summary>
    /// Loads the single analysis referenced by SoilAnalysisId and copies its values onto the plot,
    /// returning the load result so errors propagate. When there is no id or the source is not
    /// SoilAnalysisRealised, it returns an untouched result and the plot keeps whatever values it
    /// already had.
    /// </summary>
    private BusinessResult InitDataRealizedSoilAnalysis(FertiPlot fertiPlot)
    {
        BusinessResult result = new BusinessResult();
        if (fertiPlot.FertiPlotDescription.SoilAnalysisId.IsNullOrEmpty() || fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind != FertiDataSourceKind.SoilAnalysisRealised)
            return result;

        SoilAnalysisDalService soilAnalysisDalService = new SoilAnalysisDalService();
        SoilAnalysisFilter filter = new SoilAnalysisFilter();
        LoadingLevel loadingLevel = LoadingLevel.Full;
        HashSet<Guid> ids = new HashSet<Guid>
        {
            fertiPlot.FertiPlotDescription.SoilAnalysisId.Value
        };
        SoilAnalysisCollection soilAnalyses = soilAnalysisDalService.LoadSoilAnalyses(filter, loadingLevel, ids, new DefaultFilterSettings(),
            SoilAnalysisInfoLevels.CommonNecessary | SoilAnalysisInfoLevels.ElementsInformations | SoilAnalysisInfoLevels.Granulometry, result);
        // A failed load or an empty collection leaves the plot unchanged; with a set of one id,
        // only the first item is used.
        if (!result.IsSuccess || soilAnalyses.IsNullOrEmpty())
        {
            return result;
        }

        SoilAnalysis soilAnalysis = soilAnalyses[0];
        // Every converted value is expressed in this percent unit: value times its own unit's
        // Conversion, divided by the percent unit's Conversion. For example, clay 250 in a unit
        // with Conversion 0.001 and a percent Conversion of 0.01 gives 250 × 0.001 / 0.01 = 25.
        Unit percentUnit = _memorizedUnits.First(unit => unit.Symbol == "%");

        // Each unit is tested against all eight field unit ids, so every field is converted with
        // its own unit. A field whose unit id matches no memorized unit, or whose value is
        // missing, keeps its previous value on the plot, which may be an engine default.
        foreach (var memorizedUnit in _memorizedUnits)
        {
            if (memorizedUnit.Id == soilAnalysis.Granulometry.ClayUnitId && soilAnalysis.Granulometry.Clay.HasValue)
            {
                fertiPlot.FertiPlotDescription.ClayContent = (soilAnalysis.Granulometry.Clay * memorizedUnit.Conversion) / percentUnit.Conversion;
            }

            if (memorizedUnit.Id == soilAnalysis.Granulometry.FineSiltUnitId && soilAnalysis.Granulometry.FineSilt.HasValue)
            {
                fertiPlot.FertiPlotDescription.FineSilt = (soilAnalysis.Granulometry.FineSilt * memorizedUnit.Conversion) / percentUnit.Conversion;
            }

            if (memorizedUnit.Id == soilAnalysis.Granulometry.CoarseSiltUnitId && soilAnalysis.Granulometry.CoarseSilt.HasValue)
            {
                fertiPlot.FertiPlotDescription.CoarseSilt = (soilAnalysis.Granulometry.CoarseSilt * memorizedUnit.Conversion) / percentUnit.Conversion;
            }

            if (memorizedUnit.Id == soilAnalysis.Elements.TotalCaCO3UnitId && soilAnalysis.Elements.TotalCaCO3.HasValue)
            {
                fertiPlot.FertiPlotDescription.TotalCaCO3Content = (soilAnalysis.Elements.TotalCaCO3 * memorizedUnit.Conversion) / percentUnit.Conversion;
            }

            if (memorizedUnit.Id == soilAnalysis.Elements.OrganicMatterUnitId && soilAnalysis.Elements.OrganicMatter.HasValue)
            {
                fertiPlot.FertiPlotDescription.OrganicMatter = (soilAnalysis.Elements.OrganicMatter * memorizedUnit.Conversion) / percentUnit.Conversion;
            }

            if (memorizedUnit.Id == soilAnalysis.Elements.TotalCarbonUnitId && soilAnalysis.Elements.TotalCarbon.HasValue)
            {
                fertiPlot.FertiPlotDescription.TotalCarbon = (soilAnalysis.Elements.TotalCarbon * memorizedUnit.Conversion) / percentUnit.Conversion;
            }

            if (memorizedUnit.Id == soilAnalysis.Granulometry.FineSandUnitId && soilAnalysis.Granulometry.FineSand.HasValue)
            {
                fertiPlot.FertiPlotDescription.FineSand = (soilAnalysis.Granulometry.FineSand * memorizedUnit.Conversion) / percentUnit.Conversion;
            }

            if (memorizedUnit.Id == soilAnalysis.Granulometry.CoarseSandUnitId && soilAnalysis.Granulometry.CoarseSand.HasValue)
            {
                fertiPlot.FertiPlotDescription.CoarseSand = (soilAnalysis.Granulometry.CoarseSand * memorizedUnit.Conversion) / percentUnit.Conversion;
            }
        }

        // The C/N ratio, CEC and pH are copied without conversion, and only when present, so
        // missing values keep the earlier ones.
        if (soilAnalysis.Elements.CNRatio.HasValue)
        {
            fertiPlot.FertiPlotDescription.CNRatio = soilAnalysis.Elements.CNRatio.Value;
        }

        if (soilAnalysis.Elements.CEC.HasValue)
        {
            fertiPlot.FertiPlotDescription.CEC = soilAnalysis.Elements.CEC.Value;
        }

        if (soilAnalysis.Elements.H2OpH.HasValue)
        {
            fertiPlot.FertiPlotDescription.H2OpH = soilAnalysis.Elements.H2OpH.Value;
        }

        // The P, K and Mg contents keep the analysis's own units; the unit id is copied with them.
        // An empty Guid unit or a method id of zero is treated as unset, so the plot's current id
        // is kept.
        if (soilAnalysis.Elements.PhosphorusUnitId != Guid.Empty)
        {
            fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId = soilAnalysis.Elements.PhosphorusUnitId;
        }

        if (soilAnalysis.Elements.Phosphorus.HasValue)
        {
            fertiPlot.FertiPlotDescription.P2O5SoilContent = soilAnalysis.Elements.Phosphorus.Value;
        }

        if (soilAnalysis.Elements.PhosphorusMethodId != 0)
        {
            fertiPlot.FertiPlotDescription.P2O5AnalysisKindId = soilAnalysis.Elements.PhosphorusMethodId;
        }

        if (soilAnalysis.Elements.PotassiumUnitId != Guid.Empty)
        {
            fertiPlot.FertiPlotDescription.K2OSoilContentUnitId = soilAnalysis.Elements.PotassiumUnitId;
        }

        if (soilAnalysis.Elements.Potassium.HasValue)
        {
            fertiPlot.FertiPlotDescription.K2OSoilContent = soilAnalysis.Elements.Potassium.Value;
        }

        if (soilAnalysis.Elements.MagnesiumUnitId != Guid.Empty)
        {
            fertiPlot.FertiPlotDescription.MgOSoilContentUnitId = soilAnalysis.Elements.MagnesiumUnitId;
        }

        if (soilAnalysis.Elements.Magnesium.HasValue)
        {
            fertiPlot.FertiPlotDescription.MgOSoilContent = soilAnalysis.Elements.Magnesium.Value;
        }

        // The sampling depth and date are copied even when null, unlike the other fields, so they
        // always reflect the loaded analysis.
        fertiPlot.FertiPlotDescription.SamplingDepth = soilAnalysis.Description.SamplingDepth;
        fertiPlot.FertiPlotDescription.SoilAnalysisDate = soilAnalysis.Description.Date;
        return result;
    }

    /// <summary>
    /// Fills the plot's soil fields from engine reference values for the engine's department and
    /// soil kind. It throws through ParameterHelper when the plot or the engine data is null.
    /// </summary>
    private void InitDefaultDataEstimatedSoilAnalysis(FertiPlot fertiPlot, FertiEngineBase fertiEngine)
    {
        ParameterHelper.CheckNullParameter(fertiPlot, "fertiPlot");
        ParameterHelper.CheckNullParameter(fertiEngine.FertiEngineData, "fertiEngine.FertiEngineData");

        // A plot without a soil kind gets no defaults; all soil data is cleared instead, including
        // the P, K and Mg values.
        if (fertiPlot.FertiPlotDescription.SoilKindId.IsNullOrEmpty())
        {
            ResetSoilAnalysisData(fertiPlot);
            return;
        }

        // Looks in the cache with the department and soil kind from the engine's input data, not
        // with the plot's SoilKindId, so both must describe the same soil for the cache to stay
        // consistent.
        DefaultDatas? defaults =
            _defaultDatas.FirstOrDefault(d => d.DepartmentId == fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id
               && d.SoilKindId == fertiEngine.FertiEngineData.FertiEngineDataIn.SoilKind.Id);
        if (defaults == null)
        {
            defaults = new DefaultDatas
            {
                DepartmentId = fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id!.Value,
                SoilKindId = fertiEngine.FertiEngineData.FertiEngineDataIn.SoilKind.Id,
            };

            // Each GetReferenceValue call is followed by a read of the matching FertiEngineDataOut
            // property, so the call has to run before its value is taken.
            fertiEngine.GetReferenceValue("DefaultClayContent", fertiEngine.FertiEngineData);
            defaults.ClayContent = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultClayContent;

            fertiEngine.GetReferenceValue("DefaultTotalCaCO3Content", fertiEngine.FertiEngineData);
            defaults.TotalCaCO3Content = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultTotalCaCO3Content;

            fertiEngine.GetReferenceValue("DefaultOrganicMatterBySoil", fertiEngine.FertiEngineData);
            defaults.OrganicMatter = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultOrganicMatterBySoil;

            fertiEngine.GetReferenceValue("CarbonToOrganicMatterRatio", fertiEngine.FertiEngineData);
            // Total carbon is derived from organic matter divided by the ratio, and only when both
            // are present. For example, organic matter 3.4 with a ratio of 2 gives 1.7.
            if (fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultOrganicMatterBySoil != null &&
                fertiEngine.FertiEngineData.FertiEngineDataOut.CarbonToOrganicMatterRatio != null)
            {
                defaults.TotalCarbon = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultOrganicMatterBySoil /
                    fertiEngine.FertiEngineData.FertiEngineDataOut.CarbonToOrganicMatterRatio;
            }
            else
            {
                defaults.TotalCarbon = null;
            }

            fertiEngine.GetReferenceValue("DefaultCNRatio", fertiEngine.FertiEngineData);
            defaults.CNRatio = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultCNRatio;

            fertiEngine.GetReferenceValue("DefaultCEC", fertiEngine.FertiEngineData);
            defaults.CEC = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultCEC;

            fertiEngine.GetReferenceValue("DefaultH2OpH", fertiEngine.FertiEngineData);
            defaults.H2OpH = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultH2OpH;

            fertiEngine.GetReferenceValue("DefaultFineSiltContent", fertiEngine.FertiEngineData);
            defaults.FineSilt = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultFineSiltContent;

            fertiEngine.GetReferenceValue("DefaultCoarseSiltContent", fertiEngine.FertiEngineData);
            defaults.CoarseSilt = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultCoarseSiltContent;

            fertiEngine.GetReferenceValue("DefaultFineSandContent", fertiEngine.FertiEngineData);
            defaults.FineSand = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultFineSandContent;

            fertiEngine.GetReferenceValue("DefaultCoarseSandContent", fertiEngine.FertiEngineData);
            defaults.CoarseSand = fertiEngine.FertiEngineData.FertiEngineDataOut.DefaultCoarseSandContent;

            // The entry is stored after all lookups, so later plots with the same department and
            // soil kind reuse these values without calling the engine again.
            _defaultDatas.Add(defaults);
        }
        fertiPlot.FertiPlotDescription.ClayContent = defaults.ClayContent;
        fertiPlot.FertiPlotDescription.TotalCaCO3Content = defaults.TotalCaCO3Content;
        fertiPlot.FertiPlotDescription.OrganicMatter = defaults.OrganicMatter;
        fertiPlot.FertiPlotDescription.TotalCarbon = defaults.TotalCarbon;
        fertiPlot.FertiPlotDescription.CNRatio = defaults.CNRatio;
        fertiPlot.FertiPlotDescription.CEC = defaults.CEC;
        fertiPlot.FertiPlotDescription.H2OpH = defaults.H2OpH;
        fertiPlot.FertiPlotDescription.FineSilt = defaults.FineSilt;
        fertiPlot.FertiPlotDescription.CoarseSilt = defaults.CoarseSilt;
        fertiPlot.FertiPlotDescription.FineSand = defaults.FineSand;
        fertiPlot.FertiPlotDescription.CoarseSand = defaults.CoarseSand;
        // Defaults carry no sampling depth, so any depth left over from earlier data is cleared.
        fertiPlot.FertiPlotDescription.SamplingDepth = null;
        // When no P2O5 content is present, the unit falls back to the memorized "ppm" unit and the
        // analysis kind to the fixed id 4. The unit id becomes null if no "ppm" unit exists, and
        // existing contents keep their own unit and kind.
        if (fertiPlot.FertiPlotDescription.P2O5SoilContent == null)
        {
            fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId = _memorizedUnits.FirstOrDefault(unit => unit.Symbol == "ppm")?.Id;
            fertiPlot.FertiPlotDescription.P2O5AnalysisKindId = 4;
        }

        // The same ppm fallback applies to K2O and MgO, but only when their content is missing.
        if (fertiPlot.FertiPlotDescription.K2OSoilContent == null)
        {
            fertiPlot.FertiPlotDescription.K2OSoilContentUnitId = _memorizedUnits.FirstOrDefault(unit => unit.Symbol == "ppm")?.Id;
        }

        if (fertiPlot.FertiPlotDescription.MgOSoilContent == null)
        {
            fertiPlot.FertiPlotDescription.MgOSoilContentUnitId = _memorizedUnits.FirstOrDefault(unit => unit.Symbol == "ppm")?.Id;
        }

        //A chaque fois que l'on initialise un enrichissement de sol, on supprime la date de l'analyse, qui n'est pas renseigné à ce stade
        fertiPlot.FertiPlotDescription.SoilAnalysisDate = null;
    }

    /// <summary>
    /// Copies last year's soil values onto a plot whose source is EnrichmentFacts and that has a
    /// previous plot id. It loads that plot when none was supplied and passes any load error back
    /// to the caller.
    /// </summary>
    private static BusinessResult InitLastYearDataEstimatedSoilAnalysis(FertiPlot fertiPlot, FertiPlot previousFertiPlot)
    {
        BusinessResult businessResult = new BusinessResult();

        if (fertiPlot.FertiPlotDescription.PreviousPlotId.IsNullOrEmpty() ||
            fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind != FertiDataSourceKind.EnrichmentFacts) return businessResult;

        if (previousFertiPlot == null)
        {
            BusinessResult<FertiPlot> loadFertiPlotResult = LoadPreviousFertiPlot(fertiPlot);
            businessResult.Merge(loadFertiPlotResult);
            // A failed load stops the copy, so the plot keeps the defaults already written.
            if (!businessResult.IsSuccess)
                return businessResult;
            previousFertiPlot = loadFertiPlotResult.Value!;
        }

        // Values are copied only from a previous plot with the same soil kind whose own source was
        // DefaultSoil1_10000 or EnrichmentFacts. A null plot, for instance one the loader found no
        // match for, also stops here.
        if (previousFertiPlot == null || previousFertiPlot.FertiPlotDescription.SoilKindId != fertiPlot.FertiPlotDescription.SoilKindId
            || (previousFertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind != FertiDataSourceKind.DefaultSoil1_10000
                && previousFertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind != FertiDataSourceKind.EnrichmentFacts))
        {
            return businessResult;
        }

        // Each field is copied only when last year's value is non-null, so fields missing last
        // year keep this year's defaults. A content and its unit id are copied separately under
        // the same rule.
        if (previousFertiPlot.FertiPlotDescription.ClayContent != null)
        {
            fertiPlot.FertiPlotDescription.ClayContent = previousFertiPlot.FertiPlotDescription.ClayContent;
        }

        if (previousFertiPlot.FertiPlotDescription.TotalCaCO3Content != null)
        {
            fertiPlot.FertiPlotDescription.TotalCaCO3Content = previousFertiPlot.FertiPlotDescription.TotalCaCO3Content;
        }

        if (previousFertiPlot.FertiPlotDescription.OrganicMatter != null)
        {
            fertiPlot.FertiPlotDescription.OrganicMatter = previousFertiPlot.FertiPlotDescription.OrganicMatter;
        }

        if (previousFertiPlot.FertiPlotDescription.TotalCarbon != null)
        {
            fertiPlot.FertiPlotDescription.TotalCarbon = previousFertiPlot.FertiPlotDescription.TotalCarbon;
        }

        if (previousFertiPlot.FertiPlotDescription.CNRatio != null)
        {
            fertiPlot.FertiPlotDescription.CNRatio = previousFertiPlot.FertiPlotDescription.CNRatio;
        }

        if (previousFertiPlot.FertiPlotDescription.CEC != null)
        {
            fertiPlot.FertiPlotDescription.CEC = previousFertiPlot.FertiPlotDescription.CEC;
        }

        if (previousFertiPlot.FertiPlotDescription.H2OpH != null)
        {
            fertiPlot.FertiPlotDescription.H2OpH = previousFertiPlot.FertiPlotDescription.H2OpH;
        }

        if (previousFertiPlot.FertiPlotDescription.FineSilt != null)
        {
            fertiPlot.FertiPlotDescription.FineSilt = previousFertiPlot.FertiPlotDescription.FineSilt;
        }

        if (previousFertiPlot.FertiPlotDescription.CoarseSilt != null)
        {
            fertiPlot.FertiPlotDescription.CoarseSilt = previousFertiPlot.FertiPlotDescription.CoarseSilt;
        }

        if (previousFertiPlot.FertiPlotDescription.P2O5AnalysisKindId != null)
        {
            fertiPlot.FertiPlotDescription.P2O5AnalysisKindId = previousFertiPlot.FertiPlotDescription.P2O5AnalysisKindId;
        }

        if (previousFertiPlot.FertiPlotDescription.P2O5SoilContent != null)
        {
            fertiPlot.FertiPlotDescription.P2O5SoilContent = previousFertiPlot.FertiPlotDescription.P2O5SoilContent;
        }

        if (previousFertiPlot.FertiPlotDescription.P2O5SoilContentUnitId != null)
        {
            fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId = previousFertiPlot.FertiPlotDescription.P2O5SoilContentUnitId;
        }

        if (previousFertiPlot.FertiPlotDescription.K2OSoilContent != null)
        {
            fertiPlot.FertiPlotDescription.K2OSoilContent = previousFertiPlot.FertiPlotDescription.K2OSoilContent;
        }

        if (previousFertiPlot.FertiPlotDescription.K2OSoilContentUnitId != null)
        {
            fertiPlot.FertiPlotDescription.K2OSoilContentUnitId = previousFertiPlot.FertiPlotDescription.K2OSoilContentUnitId;
        }

        if (previousFertiPlot.FertiPlotDescription.MgOSoilContent != null)
        {
            fertiPlot.FertiPlotDescription.MgOSoilContent = previousFertiPlot.FertiPlotDescription.MgOSoilContent;
        }

        if (previousFertiPlot.FertiPlotDescription.MgOSoilContentUnitId != null)
        {
            fertiPlot.FertiPlotDescription.MgOSoilContentUnitId = previousFertiPlot.FertiPlotDescription.MgOSoilContentUnitId;
        }

        if (previousFertiPlot.FertiPlotDescription.FineSand != null)
        {
            fertiPlot.FertiPlotDescription.FineSand = previousFertiPlot.FertiPlotDescription.FineSand;
        }

        if (previousFertiPlot.FertiPlotDescription.CoarseSand != null)
        {
            fertiPlot.FertiPlotDescription.CoarseSand = previousFertiPlot.FertiPlotDescription.CoarseSand;
        }

        if (previousFertiPlot.FertiPlotDescription.SamplingDepth != null)
        {
            fertiPlot.FertiPlotDescription.SamplingDepth = previousFertiPlot.FertiPlotDescription.SamplingDepth;
        }
        return businessResult;
    }

    /// <summary>
    /// Chargement des infos du plot de l'année passé.
    /// </summary>
    /// <param name="fertiPlot"></param>
    private static BusinessResult<FertiPlot?> LoadPreviousFertiPlot(FertiPlot fertiPlot)
    {
        BusinessResult<FertiPlot?> businessResult = new BusinessResult<FertiPlot?>();
        if (fertiPlot.FertiPlotDescription.PreviousPlotId == null)
        {
            return businessResult;
        }

        // The plot is loaded by its id with base and description data only, which is enough for
        // the soil fields copied afterwards.
        FertiPlotFilter filter = new FertiPlotFilter
        {
            IsFertiPlotCreating = false,
            LoadingLevel = LoadingLevel.Full,
            PlotIds = new HashSet<Guid>
            {
                fertiPlot.FertiPlotDescription.PreviousPlotId.Value
            },
            FertiPlotInfoLevels = FertiPlotInfoLevels.Base | FertiPlotInfoLevels.Description
        };

        BusinessResult loadBusinessResult = new BusinessResult();
        FertiPlotCollection fertiPlots = FertiDalService.LoadFertiPlots(filter, loadBusinessResult);
        businessResult.Merge(loadBusinessResult);

        if (!businessResult.IsSuccess || fertiPlots.IsNullOrEmpty())
        {
            return businessResult;
        }

        // The loaded collection is matched on PlotId again, so an item for another plot is never
        // returned.
        businessResult.Value = fertiPlots.FirstOrDefault(item => item.FertiPlotDescription.PlotId == fertiPlot.FertiPlotDescription.PreviousPlotId);
        return businessResult;
    }
    #endregion

    /// <summary>
    /// Used for unit conversions and to find the "%" and "ppm" units.
    /// </summary>
    private readonly UnitCollection _memorizedUnits;
    /// <summary>
    /// Default-value cache for this instance, one entry per department and soil kind, filled lazily
    /// by InitDefaultDataEstimatedSoilAnalysis.
    /// </summary>
    private readonly List<DefaultDatas> _defaultDatas;

    /// <summary>
    /// Cache entry holding the engine defaults for one department and soil kind pair; TotalCarbon
    /// is already derived from organic matter and the carbon ratio.
    /// </summary>
    private sealed class DefaultDatas
    {
        public Guid DepartmentId { get; set; }
        public Guid? SoilKindId { get; set; }
        public decimal? ClayContent { get; set; }
        public decimal? TotalCaCO3Content { get; set; }
        public decimal? OrganicMatter { get; set; }
        public decimal? TotalCarbon { get; set; }
        public decimal? CNRatio { get; set; }
        public decimal? CEC { get; set; }
        public decimal? H2OpH { get; set; }
        public decimal? FineSilt { get; set; }
        public decimal? CoarseSilt { get; set; }
        public decimal? FineSand { get; set; }
        public decimal? CoarseSand { get; set; }
    }
}
