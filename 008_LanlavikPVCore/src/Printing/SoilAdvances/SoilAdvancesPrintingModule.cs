/*
 * Holds the printing parameters for the soil advances document and keeps them in step with a
 * SelectedPlotModule that loads the plot tree. The constructor configures that plot module and
 * narrows two lookups. The date-change handler and LoadSettingAndSoilAdvancePlot reload soil
 * advances for the current farm. Settings are stored per document and farm through
 * IPrintingSettingsService: LoadSetting reads them and SaveSpecificParameters writes them. When
 * the default filter switches farm, the values are saved under the old FarmId before FarmId
 * changes, then settings and plots are reloaded for the new farm. The shared state is FarmId,
 * EconomicEndingDate and the plot module's farm lists.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing.SoilAdvances
{
    // 613247
    public class SoilAdvancesPrintingModule : PlotSelectionPrintingModule
    {
        /// <summary>
        /// A date given to the constructor. When it has a value, LoadSetting uses it instead of the
        /// saved EconomicEndingDate.
        /// </summary>
        private DateTime? _initEconomicEndingDate;

        // 613247
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<SoilAdvancesPrintingModule, DateTime> EconomicEndingDateProperty =
            new ViewBase<DocumentParametersBase>.ViewValueProperty<SoilAdvancesPrintingModule, DateTime>(nameof(EconomicEndingDate));

        /// <summary>
        /// Bindable view properties. Their getters and setters below go through GetValue and
        /// SetValue, and the lookups are looked up by these keys.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<SoilAdvancesPrintingModule, DecimalFormatEconomicPrinting> DecimalEconomicFormatIdProperty =
            new ViewBase<DocumentParametersBase>.ViewValueProperty<SoilAdvancesPrintingModule, DecimalFormatEconomicPrinting>(nameof(DecimalEconomicFormatId));

        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<SoilAdvancesPrintingModule, int> AmountKindIdProperty =
            new ViewBase<DocumentParametersBase>.ViewValueProperty<SoilAdvancesPrintingModule, int>(nameof(AmountKindId));

        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<SoilAdvancesPrintingModule, int> SupplyCostKindIdProperty =
            new ViewBase<DocumentParametersBase>.ViewValueProperty<SoilAdvancesPrintingModule, int>(nameof(SupplyCostKindId));

        // 613247
        public DateTime EconomicEndingDate
        {
            get { return GetValue(EconomicEndingDateProperty); }
            set
            {
                // The value is also copied into the plot module's DocumentParameters. That value
                // would otherwise be set before the electricity selection and be ignored.
                SetValue(EconomicEndingDateProperty, value); // 613611
                // 598226 On force la valeur de la propriété ci-dessous qui est normalement set avant la propriété EcoElecSelection, donc pas pris en compte
                SelectedPlotPrintingModule.DocumentParameters.EconomicEndingDate = value;
            }
        }

        public DecimalFormatEconomicPrinting DecimalEconomicFormatId
        {
            get { return GetValue(DecimalEconomicFormatIdProperty); }
            set { SetValue(DecimalEconomicFormatIdProperty, value); }
        }

        // EconomicParameters
        public int AmountKindId
        {
            get { return GetValue(AmountKindIdProperty); }
            set { SetValue(AmountKindIdProperty, value); }
        }

        public int SupplyCostKindId
        {
            get { return GetValue(SupplyCostKindIdProperty); }
            set { SetValue(SupplyCostKindIdProperty, value); }
        }

		// 609145
        public Guid FarmId { get; set; }

        // 609145
        public SoilAdvancesPrintingModule(SelectedPlotModule selectedPlotPrintingModule, DateTime? economicEndingDate)
        {
            // The plot module has to be assigned before SetSelectedPlotPrintingModuleProperties
            // configures it.
            SelectedPlotPrintingModule = selectedPlotPrintingModule;
            // Set before the helper call, because the helper copies DocumentKind into the plot
            // module.
            DocumentKind = Lanlavik.PV.Common.Printing.DocumentKinds.SoilAdvances;
            _initEconomicEndingDate = economicEndingDate;

            SetSelectedPlotPrintingModuleProperties();

            // On recherche les EA pour retirer le FarmId (et on prend que les 3 EA Electricité, Carburant, Eau)
            ((UILookupModuleBase<LookupAmountKindModule, LookupAmountKind, EntityViewBase<LookupAmountKind>, int, LookupAmountKindFilter, EntityViewBase<LookupAmountKindFilter>>.LookupEvents
                [AmountKindIdProperty])).Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupAmountKindFilter>>(SoilAdvancesPrintingModule_Initialize);
            // On recherche les SCE pour ne pas avoir les coûts laboratoires
            ((UILookupModuleBase<LookupSupplyCostKindModule, LookupSupplyCostKind, EntityViewBase<LookupSupplyCostKind>, int, LookupSupplyCostKindFilter, EntityViewBase<LookupSupplyCostKindFilter>>.LookupEvents
                [SupplyCostKindIdProperty])).Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyCostKindFilter>>(SoilAdvancesPrintingModule_Initialize);

            // Any later change of the date reloads the soil advances. LoadSetting detaches this
            // handler while it assigns the date itself.
            EconomicEndingDateProperty.Changed += EconomicEndingDateProperty_Changed;
        }

        private void SetSelectedPlotPrintingModuleProperties()
        {
            SelectedPlotPrintingModule.DocumentKind = DocumentKind; 
            SelectedPlotPrintingModule.HideSelectionModification = false;
            // A fresh filter shows main and secondary plots (1) and hides undersown plots and
            // traces (0).
            SelectedPlotPrintingModule.PlotFilterSettings = new PlotFilterSettings();
            SelectedPlotPrintingModule.PlotFilterSettings.IsMainPlotVisible = 1;
            SelectedPlotPrintingModule.PlotFilterSettings.IsSecondaryPlotVisible = 1;
            SelectedPlotPrintingModule.PlotFilterSettings.IsUndersownPlotVisible = 0;
            SelectedPlotPrintingModule.PlotFilterSettings.IsTraceVisible = 0;
            SelectedPlotPrintingModule.IsUndersownCropNotManaged = true; // 579148
            // 571569
            SelectedPlotPrintingModule.HarvestingDateColumnOverrideRightType = Lanlavik.Rights.RightType.MinimumAccess;
            // The harvest date and harvest year columns and the harvest year filter get minimum
            // access.
            SelectedPlotPrintingModule.HarvestYearColumnOverrideRightType = Lanlavik.Rights.RightType.MinimumAccess;
            SelectedPlotPrintingModule.HarvestYearFilterOverrideRightType = Lanlavik.Rights.RightType.MinimumAccess;
            // 602389
            SelectedPlotPrintingModule.FarmColumnOverrideRightType = Lanlavik.Rights.RightType.ReadOnlyAccess;
            // The farm column is read-only and the farm filter is mandatory, so each load works on
            // one farm.
            SelectedPlotPrintingModule.FarmFilterOverrideRightType = Lanlavik.Rights.RightType.MandatoryAccess;
        }

        // 613318
        private void EconomicEndingDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, SoilAdvancesPrintingModule, DateTime> e)
        {
            // On déclenche le reload de l'arbre pour les SA
            SelectedPlotPrintingModule.LoadSoilAdvances(EconomicEndingDate, FarmId, null);
        }

        public void SubscribeEvents()
        {
            // SubscribeEvents and UnsubscribeEvents are a pair. LoadSettingAndSoilAdvancePlot
            // wraps its own farm-filter assignment between them.
            DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
        }

        public void UnsubscribeEvents()
        {
            DefaultFilterModule.FilterChanged -= DefaultFilterModule_FilterChanged;
        }

        // 609145
        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // Runs while FarmId still holds the previous farm, so the current values are stored
            // under that farm. Example: with FarmId A and the filter switched to B, settings are
            // saved for A, and only then does FarmId become B.
            SaveSpecificParameters();
            var farmId = e.ChangedFilters.FarmIds[0];
            // An empty selection is passed, so the plot tree reloads for the new farm with no
            // preselected plots.
            LoadSettingAndSoilAdvancePlot(new List<Guid>(), farmId);
        }

        // On recherche les SCE pour ne pas avoir les coûts laboratoires
        private void SoilAdvancesPrintingModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyCostKindFilter> e)
        {
            // Supply cost kinds are loaded with code and label.
            e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.CodeAndLabel;
        }

        // On recherche les EA pour retirer le FarmId (et on prend que les 3 EA Electricité, Carburant, Eau)
        private void SoilAdvancesPrintingModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupAmountKindFilter> e)
        {
            // Amount kinds are loaded with code only and limited to three ids: energy, fuel and
            // water. The farm is not applied to this lookup.
            e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Code;
            (e.Params as LookupFilterBase<int>).IdsToLoad = new HashSet<int>() { Lanlavik.Data.EnumHelper.GetNumericValue(AmountKind.EnergyPu), Lanlavik.Data.EnumHelper.GetNumericValue(AmountKind.Fuel), Lanlavik.Data.EnumHelper.GetNumericValue(AmountKind.WaterPu) };
        }

        // 609145
        public void LoadSetting(Guid farmId)
        {
            // The filter always carries the document id. The farm is added only when farmId is not
            // empty.
            SoilAdvancesPrintingSettingsFilter filter = new SoilAdvancesPrintingSettingsFilter();
            filter.DocumentId = DocumentId;
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(farmId))
                filter.FarmId = farmId;

            // Settings are read at the ClientFarm context level.
            BusinessResult<SoilAdvancesPrintingSettings> res = Lanlavik.ServiceModel.ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadSoilAdvancesPrintingSettings(filter, Lanlavik.PV.Common.Settings.PVContextLevel.ClientFarm);
            if (res != null && res.Value != null)
            {
                // Values are applied only when the result is non-null, has a Value, and passes
                // CheckBusinessResult. Otherwise the current properties stay unchanged.
                if (CheckBusinessResult(res))
                {
                    // The Changed handler is detached so this assignment does not trigger a
                    // soil-advances reload. The caller performs that load itself after
                    // LoadSetting.
                    EconomicEndingDateProperty.Changed -= EconomicEndingDateProperty_Changed;
                    // Example: if the constructor received a date, that date wins over the saved
                    // one. If it received null, the saved EconomicEndingDate is used.
                    EconomicEndingDate = (_initEconomicEndingDate.HasValue ? _initEconomicEndingDate.Value : res.Value.EconomicEndingDate);
                    EconomicEndingDateProperty.Changed += EconomicEndingDateProperty_Changed;
                    
                    AmountKindId = res.Value.AmountKindId;
                    SupplyCostKindId = res.Value.SupplyCostKindId;
                    DecimalEconomicFormatId = res.Value.DecimalFormatId;
                }
            }  

            // On recharge pour mettre à jour le label
            // On recherche les EA pour retirer le FarmId (et on prend que les 3 EA Electricité, Carburant, Eau)
            var filterAmountKind = new LookupAmountKindFilter();
            // Uses the same three ids and loading level as the amount-kind lookup initializer, so
            // the reload matches what that lookup shows.
            filterAmountKind.IdsToLoad = new HashSet<int>() { Lanlavik.Data.EnumHelper.GetNumericValue(AmountKind.EnergyPu), Lanlavik.Data.EnumHelper.GetNumericValue(AmountKind.Fuel), Lanlavik.Data.EnumHelper.GetNumericValue(AmountKind.WaterPu) };
            filterAmountKind.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Code;

            // On recherche les SCE pour ne pas avoir les coûts laboratoires
            var filterSupplyCost = new LookupSupplyCostKindFilter();
            filterSupplyCost.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.CodeAndLabel;

            BusinessResult result;
            // Both providers are queried with the filters built above, and each result is checked
            // separately.
            InstanceFor<LookupAmountKindDataProvider>(LookupAmountKindDataProvider.ContextDescription).GetEntities(filterAmountKind, out result);
            CheckBusinessResult(result);
            InstanceFor<LookupSupplyCostKindDataProvider>(LookupSupplyCostKindDataProvider.ContextDescription).GetEntities(filterSupplyCost, out result);
            CheckBusinessResult(result);
        }

        protected override void SaveSpecificParameters()
        {
            // Nothing is saved when no farm is set, because settings are stored per document and
            // farm.
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(FarmId))
            {
                SoilAdvancesPrintingSettings setting = new SoilAdvancesPrintingSettings(); 
                setting.DocumentId = DocumentId;
                setting.AmountKindId = AmountKindId;
                setting.FarmId = FarmId;
                setting.EconomicEndingDate = EconomicEndingDate;
                setting.SupplyCostKindId = SupplyCostKindId;
                setting.DecimalFormatId = DecimalEconomicFormatId;

                BusinessResult businessResult;
                // Saves every current parameter, including EconomicEndingDate and the decimal
                // format, under DocumentId and FarmId.
                Lanlavik.ServiceModel.ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveSoilAdvancesPrintingSettings(setting, out businessResult);
                CheckBusinessResult(businessResult);
            }
        }

        // 609145
        public override void LoadSettingAndSoilAdvancePlot(IEnumerable<Guid> selectedIds, Guid? farmId)
        {
            // farmId.Value is read directly, so farmId must be non-null here.
            FarmId = farmId.Value;
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(FarmId))
            {
                // 602389
                SelectedPlotPrintingModule.FarmIds = new List<Guid> { FarmId };
                // 602607
                SelectedPlotPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds = new List<Guid> { FarmId };
                // The FilterChanged handler is detached around this assignment so
                // DefaultFilterModule_FilterChanged, which calls back into this method, does not
                // run for this change.
                UnsubscribeEvents(); // 538828
                DefaultFilterModule.CurrentItem.FarmIds = new List<Guid> { FarmId };
                SubscribeEvents(); // 538828
            }

            // The plot module's harvest year is taken from the document parameters' default
            // filter.
            SelectedPlotPrintingModule.HarvestYearId = SelectedPlotPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;

            // LoadSetting runs before the reload, so LoadSoilAdvances uses the date just loaded or
            // passed to the constructor.
            LoadSetting(FarmId);

            // 538828 On charge toujours les avances aux sols
            SelectedPlotPrintingModule.LoadSoilAdvances(EconomicEndingDate, FarmId, selectedIds);
        }
    }
}
