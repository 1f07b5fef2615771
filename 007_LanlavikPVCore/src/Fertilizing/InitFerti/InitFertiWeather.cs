using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.InitFerti
{
    /// <summary>
    /// Fills the plot's monthly rainfall for one element per call. The chosen formula code lives in
    /// instance state, and the per-department defaults are cached for the instance's lifetime.
    /// </summary>
    public class InitFertiWeather
    {
        private readonly List<DefaultDatas> _defaultDatas;
        private readonly FertiInitHelperService _fertiInitHelperService;
        private string _currentMainFormulaCodeToInit;

        public InitFertiWeather(FertiInitHelperService fertiInitHelperService)
        {
            _fertiInitHelperService = fertiInitHelperService;
            _defaultDatas = new List<DefaultDatas>();
        }

        /// <summary>
        /// Check whether the fertiPlot parameters should be initialized
        /// </summary>
        /// <param name="fertiPlot">Plot to fertilize</param>
        /// <param name="initFertiPlotParams">The initialization parameters</param>
        /// <param name="fertiEngine">Engine used to initialize default values</param>
        public void Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams, FertiEngineBase fertiEngine)
        {
            // This also sets the formula code that InitWeatherData uses below, so it must run
            // first.
            FertiElements elementToInitPluvio = GetElementToInitPluvio(fertiPlot, initFertiPlotParams);

            // Only the engine matching the chosen element writes the rainfall. Other engines in
            // the same run leave it alone, so rainfall is filled once.
            if (fertiEngine.FertiElement == elementToInitPluvio)
            {
                fertiPlot.FertiPlotDescription.FertiPlotPluvio = InitWeatherData(fertiPlot, _currentMainFormulaCodeToInit, fertiEngine);
            }
        }

        /// <summary>
        /// Gets the element (N, CaO...) to init. According to the following priority order
        /// </summary>
        /// 1. Calcium: CaO, CaOUsers;
        /// 2. Sulfur: S or SUsers;
        /// 3. Nitrogen: N or NUsers.
        /// <remarks>
        /// If we want to initialize all, for example, when the user clicks 'Save As New',
        /// we always priority "Ca" and "S" even if the formula code is 'NO_INIT' or 'TR'
        /// </remarks>
        /// <param name="fertiPlot"></param>
        /// <param name="initParams"></param>
        /// <returns></returns>
        public FertiElements GetElementToInitPluvio(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // Reset on each call, so a None result never reuses the previous plot's code.
            _currentMainFormulaCodeToInit = string.Empty;

            if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ca) || initParams.ElementsToInitialize.HasFlag(FertiElements.N) || initParams.ElementsToInitialize.HasFlag(FertiElements.S))
            {
                string mainMethodCodeCaO = fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode;
                string mainMethodCodeN = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
                string mainMethodCodeS = fertiPlot.FertiPlotDescription.FertiPlotSResult.MainFormulaCode;

                if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ca) && mainMethodCodeCaO == FertiMainFormulaCode.F_X_CaO)
                {
                    _currentMainFormulaCodeToInit = mainMethodCodeCaO;
                    return FertiElements.Ca;
                }

                if (initParams.ElementsToInitialize.HasFlag(FertiElements.S))
                {
                    if (mainMethodCodeS == FertiMainFormulaCode.F_X_S)
                    {
                        _currentMainFormulaCodeToInit = mainMethodCodeS;
                        return FertiElements.S;
                    }
                }

                if (initParams.ElementsToInitialize.HasFlag(FertiElements.N))
                {
                    if ((mainMethodCodeN == FertiMainFormulaCode.F_X_CAUMSW
                                       || mainMethodCodeN == FertiMainFormulaCode.F_X_CAUCAPSW
                                       || mainMethodCodeN == FertiMainFormulaCode.F_X_PCN
                                       || mainMethodCodeN == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE))
                    {
                        _currentMainFormulaCodeToInit = mainMethodCodeN;
                        return FertiElements.N;
                    }
                }
            }
            return FertiElements.None;
        }

        /// <summary>
        /// Initialize the weather monthly data (pluvio in newFerti ) of the plot to fertilize
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="methodCode"></param>
        /// <param name="fertiEngine"></param>
        private FertiPlotPluvio InitWeatherData(FertiPlot fertiPlot, string methodCode, FertiEngineBase fertiEngine)
        {
            //20/07/2017: Initialization of the pluviometry when the element to initialize is N.
            //RZ-228: Le programme Newferti doit initialiser les pluviométries liées au P-KCa-SO3.
            //Initialize for P, KCa-SO3 values

            //Note: One can have several elements to initialize at the same time (N, CaO, K, and other). Some formulas incudes more than one element to initialize - PCN for example
            //The following code identifies the elements which needs a new pluviometry initialization.
            FertiDefaultValues refValues = _fertiInitHelperService.GetFertiDefaultValues(fertiPlot.FertiPlotDescription.CityId, fertiPlot.FertiPlotDescription.HarvestYearId);

            // The local defaults supply the base months. Missing months are then filled month by
            // month from the department defaults.
            FertiPlotPluvio fertiPlotPluvio = refValues?.Pluvio;

            if (fertiPlotPluvio == null)
                fertiPlotPluvio = new FertiPlotPluvio();

            var methodCodesToCheck = new List<string> { FertiMainFormulaCode.F_X_CAUMSW, FertiMainFormulaCode.F_X_CAUCAPSW, FertiMainFormulaCode.F_X_PCN, FertiMainFormulaCode.F_X_S, FertiMainFormulaCode.F_X_CaO,
                FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE};

            FertiEngineData engineData = fertiEngine.FertiEngineData;

            // Formulas outside this list, and engines without data, get the local values or an
            // empty object with no default filling.
            if (!methodCodesToCheck.Contains(methodCode) || engineData == null)
                return fertiPlotPluvio;

            // Cached by department and by whether the plot has local defaults: plots without them
            // share the global reference values, plots with them an empty PreviousFertiPlot record.
            DefaultDatas defaultDatas = _defaultDatas.FirstOrDefault(d => d.DepartmentId == fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id
                && (d.DataSourceKind == PluvioDataSourceKind.GlobalDefaultValue) == (refValues?.Pluvio == null));

            if (defaultDatas == null)
            {
                defaultDatas = new DefaultDatas { DepartmentId = fertiEngine.FertiEngineData.FertiEngineDataIn.Department.Id.Value };

                if (refValues?.Pluvio == null)
                {
                    defaultDatas.DataSourceKind = PluvioDataSourceKind.GlobalDefaultValue;

                    //We can have an occasion to create a new DefaultData object only for the CAUMSW monthly pluviometries
                    fertiEngine.GetReferenceValue("DefaultPluvioAugust", engineData);
                    defaultDatas.PluvioAugust = engineData.FertiEngineDataOut.DefaultPluvioAugust;

                    fertiEngine.GetReferenceValue("DefaultPluvioSeptember", engineData);
                    defaultDatas.PluvioSeptember = engineData.FertiEngineDataOut.DefaultPluvioSeptember;

                    fertiEngine.GetReferenceValue("DefaultPluvioOctober", engineData);
                    defaultDatas.PluvioOctober = engineData.FertiEngineDataOut.DefaultPluvioOctober;

                    fertiEngine.GetReferenceValue("DefaultPluvioNovember", engineData);
                    defaultDatas.PluvioNovember = engineData.FertiEngineDataOut.DefaultPluvioNovember;

                    fertiEngine.GetReferenceValue("DefaultPluvioDecember", engineData);
                    defaultDatas.PluvioDecember = engineData.FertiEngineDataOut.DefaultPluvioDecember;

                    fertiEngine.GetReferenceValue("DefaultPluvioJanuary", engineData);
                    defaultDatas.PluvioJanuary = engineData.FertiEngineDataOut.DefaultPluvioJanuary;

                    fertiEngine.GetReferenceValue("DefaultPluvioFebruary", engineData);
                    defaultDatas.PluvioFebruary = engineData.FertiEngineDataOut.DefaultPluvioFebruary;

                    fertiEngine.GetReferenceValue("DefaultPluvioMarch", engineData);
                    defaultDatas.PluvioMarch = engineData.FertiEngineDataOut.DefaultPluvioMarch;

                    fertiEngine.GetReferenceValue("DefaultPluvioApril", engineData);
                    defaultDatas.PluvioApril = engineData.FertiEngineDataOut.DefaultPluvioApril;

                    fertiEngine.GetReferenceValue("DefaultPluvioMay", engineData);
                    defaultDatas.PluvioMay = engineData.FertiEngineDataOut.DefaultPluvioMay;

                    fertiEngine.GetReferenceValue("DefaultPluvioJune", engineData);
                    defaultDatas.PluvioJune = engineData.FertiEngineDataOut.DefaultPluvioJune;

                    fertiEngine.GetReferenceValue("DefaultPluvioJuly", engineData);
                    defaultDatas.PluvioJuly = engineData.FertiEngineDataOut.DefaultPluvioJuly;
                }
                else {
                    // No months are loaded here, so the null checks below fill nothing. Only the
                    // source kind is set.
                    defaultDatas.DataSourceKind = PluvioDataSourceKind.PreviousFertiPlot;
                }

                _defaultDatas.Add(defaultDatas);
            }

            if (fertiPlotPluvio.PluvioAugust == null)
                fertiPlotPluvio.PluvioAugust = defaultDatas.PluvioAugust;

            if (fertiPlotPluvio.PluvioSeptember == null)
                fertiPlotPluvio.PluvioSeptember = defaultDatas.PluvioSeptember;

            if (fertiPlotPluvio.PluvioOctober == null)
                fertiPlotPluvio.PluvioOctober = defaultDatas.PluvioOctober;

            if (fertiPlotPluvio.PluvioNovember == null)
                fertiPlotPluvio.PluvioNovember = defaultDatas.PluvioNovember;

            if (fertiPlotPluvio.PluvioDecember == null)
                fertiPlotPluvio.PluvioDecember = defaultDatas.PluvioDecember;

            if (fertiPlotPluvio.PluvioJanuary == null)
                fertiPlotPluvio.PluvioJanuary = defaultDatas.PluvioJanuary;

            if (fertiPlotPluvio.PluvioFebruary == null)
                fertiPlotPluvio.PluvioFebruary = defaultDatas.PluvioFebruary;

            if (fertiPlotPluvio.PluvioMarch == null)
                fertiPlotPluvio.PluvioMarch = defaultDatas.PluvioMarch;

            if (fertiPlotPluvio.PluvioApril == null)
                fertiPlotPluvio.PluvioApril = defaultDatas.PluvioApril;

            if (fertiPlotPluvio.PluvioMay == null)
                fertiPlotPluvio.PluvioMay = defaultDatas.PluvioMay;

            if (fertiPlotPluvio.PluvioJune == null)
                fertiPlotPluvio.PluvioJune = defaultDatas.PluvioJune;

            if (fertiPlotPluvio.PluvioJuly == null)
                fertiPlotPluvio.PluvioJuly = defaultDatas.PluvioJuly;

            // An explicit source kind from the local defaults wins over the cached one.
            if (fertiPlotPluvio.DataSourceKind == PluvioDataSourceKind.None)
                fertiPlotPluvio.DataSourceKind = defaultDatas.DataSourceKind;

            //03/01/2018: Update the temporal pluviometry year with the current pluviometry
            //            As the pluviometry is a monthly data, use the pluviometry of october to deduct the year.
            if (fertiPlotPluvio.PluvioYear == null)
                fertiPlotPluvio.PluvioYear = FertilizingRule.GetYearPluviometry(fertiPlotPluvio);

            return fertiPlotPluvio;
        }

        /// <summary>
        /// Per-department cache entry holding the source kind and the twelve monthly rainfall
        /// defaults from August to July.
        /// </summary>
        private sealed class DefaultDatas
        {
            public Guid DepartmentId { get; set; }

            public PluvioDataSourceKind DataSourceKind { get; set; }

            public decimal? PluvioAugust { get; set; }

            public decimal? PluvioSeptember { get; set; }

            public decimal? PluvioOctober { get; set; }

            public decimal? PluvioNovember { get; set; }

            public decimal? PluvioDecember { get; set; }

            public decimal? PluvioJanuary { get; set; }

            public decimal? PluvioFebruary { get; set; }

            public decimal? PluvioMarch { get; set; }

            public decimal? PluvioApril { get; set; }

            public decimal? PluvioMay { get; set; }

            public decimal? PluvioJune { get; set; }

            public decimal? PluvioJuly { get; set; }
        }
    }
}
