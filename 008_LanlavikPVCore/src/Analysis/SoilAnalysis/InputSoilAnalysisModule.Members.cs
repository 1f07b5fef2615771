using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// The fields and properties of the soil analysis screen's module that its other parts use: the values kept from the
    /// last analysis saved (offered again to the next one), the memorized units, methods and content classes, the
    /// analysis data catalogue, the business filter, and the loads of the analysis parts when their tab is shown.
    /// </summary>
    public partial class InputSoilAnalysisModule : PVModule<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView>
    {
        #region Fields

        /// <summary>Edit right of the detail pane (see <see cref="GetDetailRightType"/>).</summary>
        private RightType _detailRightType;

        /// <summary>The business filter has been loaded (once per module).</summary>
        private bool _isFilterLoaded;

        /// <summary>Analysis date of the last analysis added, offered to the next one.</summary>
        private DateTime? _lastAnalysisDate;

        /// <summary>Collect date of the last analysis added, offered to the next one.</summary>
        private DateTime? _lastCollectDate;

        /// <summary>Laboratory of the last analysis added, offered to the next one while it belongs to its farm group.</summary>
        private Guid? _lastLaboratoryId;

        private AnalysisDataCollection _analysisDatas;

        #endregion

        #region Constructor

        /// <summary>The module of the soil analysis screen, on its business filter.</summary>
        public InputSoilAnalysisModule(SoilAnalysisBusinessFilterModule filterModule)
            : this()
        {
            BusinessFilterModule = filterModule;
            BusinessFilterModule.HostModule = this;
        }

        #endregion

        #region Properties

        /// <summary>Units of the last analysis added, by analysis data code: the defaults of the next one.</summary>
        public Dictionary<string, Guid> MemorizedSoilAnalysisUnits { get; private set; }

        /// <summary>Methods of the last analysis added, by analysis data code: the defaults of the next one.</summary>
        public Dictionary<string, int> MemorizedSoilAnalysisMethods { get; private set; }

        /// <summary>Content classes of the last analysis added, by analysis data code: the defaults of the next one.</summary>
        public Dictionary<string, int?> MemorizedElementContentClasses { get; private set; }

        /// <summary>The analysis is being added from the plot screen.</summary>
        public bool IsAddedFromPlot { get; set; }

        /// <summary>The catalogue of the analysed data (default units and ranges), loaded once.</summary>
        public AnalysisDataCollection AnalysisDatas
        {
            get
            {
                if (_analysisDatas == null)
                {
                    BusinessResult businessResult;
                    var analysisDatas = ServiceProviderHelper<IInputSoilAnalysisService>.Instance.LoadAnalysisDatas(out businessResult);
                    CheckBusinessResult(businessResult);
                    _analysisDatas = analysisDatas ?? new AnalysisDataCollection();
                }
                return _analysisDatas;
            }
        }

        /// <summary>Number of companies the farm groups of the default filter belong to.</summary>
        public int DefaultFilterSettingsFarmGroupCompaniesCount
        {
            get { return GetValue(DefaultFilterSettingsFarmGroupCompaniesCountProperty); }
            set { SetValue(DefaultFilterSettingsFarmGroupCompaniesCountProperty, value); }
        }

        /// <summary>The filter of the analyses shown (the business filter's).</summary>
        public SoilAnalysisFilter SoilAnalysisFilter
        {
            get { return ((SoilAnalysisBusinessFilterModule)BusinessFilterModule).CurrentEntity; }
            set { ((SoilAnalysisBusinessFilterModule)BusinessFilterModule).CurrentEntity = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Right on the farm groups of a map showing soil analyses: the right of the soil analysis function ("6").
        /// </summary>
        public static RightType GetFarmGroupOverrideRightType()
        {
            return FunctionManager.Instance.GetFunction("6").RightType;
        }

        private void GranulometryProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<SoilAnalysisView> e)
        {
            // The granulometry is read when its tab is first shown; an analysis being added already has its own.
            if (e.ParentView != null && !e.ParentView.IsAdding && e.ParentView.Entity.Granulometry == null)
                LoadData(SoilAnalysisInfoLevels.Granulometry);
        }

        private void ElementsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<SoilAnalysisView> e)
        {
            if (e.ParentView != null && !e.ParentView.IsAdding && e.ParentView.Entity.Elements == null)
                LoadData(SoilAnalysisInfoLevels.Elements);
        }

        private void MicronutrientsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<SoilAnalysisView> e)
        {
            if (e.ParentView != null && !e.ParentView.IsAdding && e.ParentView.Entity.Micronutrients == null)
                LoadData(SoilAnalysisInfoLevels.Micronutrients);
        }

        /// <summary>
        /// A new analysis: dated as the last one added (today otherwise), in the farm group remembered (or the only one of
        /// the default filter), with the laboratory of the last one while it belongs to that group, and the units, methods
        /// and content classes memorized (the catalogue's default units otherwise).
        /// </summary>
        private void SoilAnalysisViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView> e)
        {
            var analysis = e.NewEntity;
            analysis.Id = Guid.NewGuid();

            analysis.Description = new SoilAnalysisDescription();
            analysis.Description.IsVisible = true;
            analysis.Description.Date = _lastAnalysisDate ?? DateTime.Today;
            analysis.Description.CollectDate = _lastCollectDate ?? analysis.Description.Date;

            var farmGroupIds = DefaultFilter?.FarmGroupIds;
            if (!GuidHelper.IsNullOrEmpty(_lastFarmGroupId) && (farmGroupIds == null || farmGroupIds.Contains(_lastFarmGroupId)))
                analysis.Description.FarmGroupId = _lastFarmGroupId;
            else if (farmGroupIds != null && farmGroupIds.Count == 1)
                analysis.Description.FarmGroupId = farmGroupIds.First();

            if (_lastLaboratoryId.HasValue && !GuidHelper.IsNullOrEmpty(analysis.Description.FarmGroupId)
                && IsLaboratoryInFarmGroup(_lastLaboratoryId.Value, analysis.Description.FarmGroupId))
                analysis.Description.LaboratoryId = _lastLaboratoryId;

            analysis.Granulometry = new SoilAnalysisGranulometry
            {
                ClayUnitId = GetDefaultUnit(GranulometricAnalysisDatas.Clay.StringValueOf()),
                CoarseSandUnitId = GetDefaultUnit(GranulometricAnalysisDatas.CoarseSand.StringValueOf()),
                CoarseSiltUnitId = GetDefaultUnit(GranulometricAnalysisDatas.CoarseSilt.StringValueOf()),
                CobbleUnitId = GetDefaultUnit(GranulometricAnalysisDatas.Cobble.StringValueOf()),
                FineSandUnitId = GetDefaultUnit(GranulometricAnalysisDatas.FineSand.StringValueOf()),
                FineSiltUnitId = GetDefaultUnit(GranulometricAnalysisDatas.FineSilt.StringValueOf()),
                GravelUnitId = GetDefaultUnit(GranulometricAnalysisDatas.Gravel.StringValueOf())
            };

            analysis.Elements = new SoilAnalysisElements
            {
                CalciumUnitId = GetDefaultUnit(ElementsAnalysisDatas.Calcium.StringValueOf()),
                CECUnitId = GetDefaultUnit(ElementsAnalysisDatas.CEC.StringValueOf()),
                CECSaturationUnitId = GetDefaultUnit(ElementsAnalysisDatas.CECSaturation.StringValueOf()),
                FreeCaCO3UnitId = GetDefaultUnit(ElementsAnalysisDatas.FreeCaCO3.StringValueOf()),
                MagnesiumUnitId = GetDefaultUnit(ElementsAnalysisDatas.Magnesium.StringValueOf()),
                OrganicMatterUnitId = GetDefaultUnit(ElementsAnalysisDatas.OrganicMatter.StringValueOf()),
                PhosphorusUnitId = GetDefaultUnit(ElementsAnalysisDatas.Phosphorus.StringValueOf()),
                PotassiumUnitId = GetDefaultUnit(ElementsAnalysisDatas.Potassium.StringValueOf()),
                SodiumUnitId = GetDefaultUnit(ElementsAnalysisDatas.Sodium.StringValueOf()),
                SulfurUnitId = GetDefaultUnit(ElementsAnalysisDatas.Sulfur.StringValueOf()),
                TotalCaCO3UnitId = GetDefaultUnit(ElementsAnalysisDatas.TotalCaCO3.StringValueOf()),
                TotalCarbonUnitId = GetDefaultUnit(ElementsAnalysisDatas.TotalCarbon.StringValueOf()),
                TotalNitrogenUnitId = GetDefaultUnit(ElementsAnalysisDatas.TotalNitrogen.StringValueOf()),
                NitricNUnitId = GetDefaultUnit(ElementsAnalysisDatas.NitricN.StringValueOf()),
                AmmoniacalNUnitId = GetDefaultUnit(ElementsAnalysisDatas.AmmoniacalN.StringValueOf()),
                MineralNUnitId = GetDefaultUnit(ElementsAnalysisDatas.MineralN.StringValueOf()),
                OrganicNUnitId = GetDefaultUnit(ElementsAnalysisDatas.OrganicN.StringValueOf()),
                // A method id of NA counts as no method.
                PhosphorusMethodId = GetDefaultMethod(ElementsAnalysisDatas.Phosphorus.StringValueOf()) ?? (int)AnalysisDataMethodIdValues.NA,
                PhosphorusElementClassId = GetDefaultElementClass(ElementsAnalysisDatas.Phosphorus.StringValueOf()),
                PotassiumElementClassId = GetDefaultElementClass(ElementsAnalysisDatas.Potassium.StringValueOf()),
                MagnesiumElementClassId = GetDefaultElementClass(ElementsAnalysisDatas.Magnesium.StringValueOf()),
                TotalNitrogenElementClassId = GetDefaultElementClass(ElementsAnalysisDatas.TotalNitrogen.StringValueOf()),
                OrganicMatterElementClassId = GetDefaultElementClass(ElementsAnalysisDatas.OrganicMatter.StringValueOf())
            };

            analysis.Micronutrients = new SoilAnalysisMicronutrients
            {
                AluminumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Aluminum.StringValueOf()),
                ArsenicUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Arsenic.StringValueOf()),
                BoronUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Boron.StringValueOf()),
                CadmiumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Cadmium.StringValueOf()),
                ChromiumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Chromium.StringValueOf()),
                CopperUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Copper.StringValueOf()),
                IronUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Iron.StringValueOf()),
                LeadUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Lead.StringValueOf()),
                ManganeseUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Manganese.StringValueOf()),
                MercuryUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Mercury.StringValueOf()),
                MolybdenumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Molybdenum.StringValueOf()),
                NickelUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Nickel.StringValueOf()),
                SeleniumUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Selenium.StringValueOf()),
                ZincUnitId = GetDefaultUnit(MicronutrientsAnalysisDatas.Zinc.StringValueOf()),
                BoronMethodId = GetDefaultMethod(MicronutrientsAnalysisDatas.Boron.StringValueOf()),
                CopperMethodId = GetDefaultMethod(MicronutrientsAnalysisDatas.Copper.StringValueOf()),
                IronMethodId = GetDefaultMethod(MicronutrientsAnalysisDatas.Iron.StringValueOf()),
                ManganeseMethodId = GetDefaultMethod(MicronutrientsAnalysisDatas.Manganese.StringValueOf()),
                MolybdenumMethodId = GetDefaultMethod(MicronutrientsAnalysisDatas.Molybdenum.StringValueOf()),
                ZincMethodId = GetDefaultMethod(MicronutrientsAnalysisDatas.Zinc.StringValueOf())
            };
        }

        #endregion
    }
}
