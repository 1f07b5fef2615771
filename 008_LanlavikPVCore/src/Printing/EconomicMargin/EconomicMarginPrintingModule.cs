/*
 * Holds the parameters of an economic margin print (amount kind, supply cost kind, harvest price
 * kind and decimal format) and keeps them in step with the chosen document. Each DocumentId change
 * loads that document's saved printing settings through the printing settings service. During a
 * filter preview change it also loads the user's economic settings. It then preloads the three
 * lookups, merging their results into one business result before checking it. Next it pushes the
 * document code and harvest year rights to the shared SelectedPlotModule, raises
 * DisplayHarvestYearChanging for the form and may reapply the default filter.
 * SaveSpecificParameters writes the current values back through the same service.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Printing.EconomicMargin
{
    /// <summary>
    /// Print module for the economic margin document; it needs the SelectedPlotModule of the
    /// selection sub-form, which it drives on every document change.
    /// </summary>
    public class EconomicMarginPrintingModule : PlotSelectionPrintingModule
    {
        public delegate void DisplayHarvestYearChangingEventHandler(object sender, DisplayHarvestYearChangingEventArgs e);

        /// <summary>
        /// Raised by ManageHarvestYearDisplay on each handled document change;
        /// EconomicMarginPrintingForm copies the right it carries onto its filter control's harvest
        /// year override.
        /// </summary>
        public event DisplayHarvestYearChangingEventHandler DisplayHarvestYearChanging;


        #region property

        /// <summary>
        /// Each parameter pairs a static view property descriptor with an instance wrapper that
        /// reads and writes through GetValue/SetValue; the same descriptors key the lookup
        /// Initialize events hooked in the constructor.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicMarginPrintingModule, int> AmountKindIdProperty
            = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicMarginPrintingModule, int>("AmountKindId");

        public int AmountKindId
        {
            get { return GetValue(AmountKindIdProperty); }
            set { SetValue(AmountKindIdProperty, value); }
        }

        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicMarginPrintingModule, int> SupplyCostKindIdProperty
            = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicMarginPrintingModule, int>("SupplyCostKindId");

        public int SupplyCostKindId
        {
            get { return GetValue(SupplyCostKindIdProperty); }
            set { SetValue(SupplyCostKindIdProperty, value); }
        }

        /// <summary>
        /// Stored as short; a null harvest price kind in loaded settings is turned into 0 before it
        /// reaches this property.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicMarginPrintingModule, short> HarvestPriceKindIdProperty
            = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicMarginPrintingModule, short>("HarvestPriceKindId");

        public short HarvestPriceKindId
        {
            get { return GetValue(HarvestPriceKindIdProperty); }
            set { SetValue(HarvestPriceKindIdProperty, value); }
        }

        /// <summary>
        /// Holds an enum value rather than a key; it is set from saved settings or derived from the
        /// solution's activity kinds in UpdateDecimalEconomicFormatIdFromPrintingSettings.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicMarginPrintingModule, DecimalFormatEconomicPrinting> DecimalEconomicFormatIdProperty
            = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicMarginPrintingModule, DecimalFormatEconomicPrinting>("DecimalEconomicFormatId");

        public DecimalFormatEconomicPrinting DecimalEconomicFormatId
        {
            get { return GetValue(DecimalEconomicFormatIdProperty); }
            set { SetValue(DecimalEconomicFormatIdProperty, value); }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Constructeur du Module
        /// </summary>
        /// <param name="selectedPlotPrintingModule"></param>
        public EconomicMarginPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            // init DocumentKind
            this.DocumentKind = DocumentKinds.CornMargin;

            // The selection module gets the same document kind, so both modules work on the corn
            // margin documents.
            selectedPlotPrintingModule.DocumentKind = this.DocumentKind;

            // Kept so later document changes can push the document code and harvest year rights
            // into the selection.
            this.SelectedPlotPrintingModule = selectedPlotPrintingModule;

            // Each lookup bound to one of these properties loads its entries at List level when it
            // initializes.
            LookupAmountKindModule.LookupEvents[AmountKindIdProperty].Initialize += EconomicMarginPrintingModule_InitializeAmountKind;
            LookupSupplyCostKindModule.LookupEvents[SupplyCostKindIdProperty].Initialize += EconomicMarginPrintingModule_InitializeSupplyCostKind;
            LookupHarvestPriceKindModule.LookupEvents[HarvestPriceKindIdProperty].Initialize += this.EconomicMarginPrintingModule_Initialize_LookupHarvestPrice;
            // Every DocumentId change reloads all parameters for the new document.
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
        }

        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            var settings = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadEconomicMarginPrintingSettings(e.CurrentValue, PVContextLevel.Printing);
            // Starts as an empty result; user settings are only queried while a filter preview
            // change is executing.
            var resultPrintingEconomicUserSettings = new BusinessResult<PrintingEconomicUserSettings>();

            if (this.ChangeFilterPreviewExecuting)
            {
                resultPrintingEconomicUserSettings = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadPrintingEconomicUserSettings(e.CurrentValue, PVContextLevel.Printing);
            }

            // If the document's settings fail to load or have no value, nothing else runs:
            // properties keep their previous values and no lookup, code or harvest year update
            // happens.
            if (this.CheckBusinessResult(settings) && settings?.Value != null)
            {
                var printingSettings = settings.Value;

                // During a filter preview change, the user's economic settings win over the
                // document's saved ones; for example, user SupplyCostKindId 3 and saved 5 gives 3.
                // Otherwise the saved economic settings are used.
                if (this.ChangeFilterPreviewExecuting && this.CheckBusinessResult(resultPrintingEconomicUserSettings) && resultPrintingEconomicUserSettings?.Value != null)
                {
                    PrintingEconomicUserSettings userSettings = resultPrintingEconomicUserSettings.Value;
                    if (userSettings != null)
                    {
                        this.SupplyCostKindId = userSettings.SupplyCostKindId;
                        this.HarvestPriceKindId = userSettings.HarvestPriceKindId.GetValueOrDefault();
                    }
                }
                else if (printingSettings != null)
                {
                    this.SupplyCostKindId = printingSettings.EconomicUserSettings.SupplyCostKindId;
                    this.HarvestPriceKindId = printingSettings.EconomicUserSettings.HarvestPriceKindId.GetValueOrDefault();
                }

                if (printingSettings != null)
                {
                    // Amount kind and decimal format always come from the document's settings,
                    // never from the user's economic settings.
                    this.AmountKindId = printingSettings.AmountKindId;
                    this.UpdateDecimalEconomicFormatIdFromPrintingSettings(printingSettings.ThirdId, printingSettings.DecimalFormatId);
                }

                // Built after AmountKindId is set, so the amount kind lookup loads only that
                // single id at Identification level, while supply cost and harvest price kinds
                // load full lists.
                var paramsAmountKind = new LookupAmountKindFilter
                {
                    IdsToLoad = new System.Collections.Generic.HashSet<int> { this.AmountKindId },
                    LoadingLevel = LoadingLevel.Identification
                };
                var paramsSupplyCostKind = new LookupSupplyCostKindFilter
                {
                    LoadingLevel = LoadingLevel.List
                };
                var paramsHarvestPriceKind = new LookupHarvestPriceKindFilter
                {
                    LoadingLevel = LoadingLevel.List
                };

                BusinessResult result;

                // Each lookup result is merged into settings so the single CheckBusinessResult
                // after the three loads reports any failure.
                this.InstanceFor<LookupAmountKindDataProvider>(LookupAmountKindDataProvider.ContextDescription).InitEntities(paramsAmountKind, out result);
                settings.Merge(result);

                this.InstanceFor<LookupSupplyCostKindDataProvider>(LookupSupplyCostKindDataProvider.ContextDescription).GetEntities(paramsSupplyCostKind, out result);
                settings.Merge(result);

                this.InstanceFor<LookupHarvestPriceKindDataProvider>().GetEntities(paramsHarvestPriceKind, out result);
                settings.Merge(result);
                this.CheckBusinessResult(settings);

                // The previous document is fetched too because ManagePlotReload depends on which
                // document family is being left.
                var docCurr = this.GetCurrentDocument(e.CurrentValue);
                var docOld = this.GetOldDocument(e.OldValue);

                // Order matters: code first, then harvest year rights, then a possible filter
                // reapply that reloads plots with those rights in place.
                this.SetDocumentCode(docCurr);

                this.ManageHarvestYearDisplay(docCurr);

                this.ManagePlotReload(docCurr, docOld);
            }
        }

        /// <summary>
        /// A null document leaves the selection's current code unchanged.
        /// </summary>
        private void SetDocumentCode(LookupDocument currentDocument)
        {
            if (currentDocument != null)
            {
                this.SelectedPlotPrintingModule.DocumentCode = currentDocument.Code;
            }
        }

        private LookupDocument GetCurrentDocument(Guid currentDocId)
        {
            return this.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(currentDocId);
        }

        private LookupDocument GetOldDocument(Guid oldDocId)
        {
            return this.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(oldDocId);
        }

        /// <summary>
        /// Reapplies the current default filter only when switching from a recap document
        /// (TwoColumnRecap, SummaryColumns, CoOpRecapGroupQualityMargin) to a quality margin one.
        /// For example, SummaryColumns to SummaryQualityGroupMargin triggers it, while the reverse
        /// direction or a null document does nothing.
        /// </summary>
        private void ManagePlotReload(LookupDocument currentDoc, LookupDocument oldDoc)
        {
            if (currentDoc != null)
            {
                if (       currentDoc.Code == EnumHelper.GetDataValue(DocumentCodes.SummaryQualityGroupMargin)
                        || currentDoc.Code == EnumHelper.GetDataValue(DocumentCodes.QualityMarginParcelsDetailsGroupByCostCenter)
                        || currentDoc.Code == EnumHelper.GetDataValue(DocumentCodes.CoOpSummaryTonnageQualityGroupMargin))
                {
                    if (oldDoc != null)
                    {
                        if (       oldDoc.Code == EnumHelper.GetDataValue(DocumentCodes.TwoColumnRecap)
                                || oldDoc.Code == EnumHelper.GetDataValue(DocumentCodes.SummaryColumns)
                                || oldDoc.Code == EnumHelper.GetDataValue(DocumentCodes.CoOpRecapGroupQualityMargin))
                        {
                            this.DefaultFilterChanging(this.DefaultFilterModule.CurrentEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The three recap documents open the selection's harvest year column and filter as
        /// ReadWrite and leave the form's filter year as DontManage. Every other document,
        /// including null, gets the opposite, so only one place can edit the harvest year.
        /// </summary>
        private void ManageHarvestYearDisplay(LookupDocument lookupDocument)
        {
            var rightType = RightType.DontManage ;
            var displayFilterRightType = RightType.DontManage;
            if (lookupDocument != null
                && (   lookupDocument.Code == EnumHelper.GetDataValue(DocumentCodes.TwoColumnRecap)
                    || lookupDocument.Code == EnumHelper.GetDataValue(DocumentCodes.SummaryColumns)
                    || lookupDocument.Code == EnumHelper.GetDataValue(DocumentCodes.CoOpRecapGroupQualityMargin)))
            {
                rightType = RightType.ReadWrite;
            }
            else
            {
                displayFilterRightType = RightType.ReadWrite;
            }

            this.SelectedPlotPrintingModule.HarvestYearColumnOverrideRightType = rightType;
            this.SelectedPlotPrintingModule.HarvestYearFilterOverrideRightType = rightType;

            this.DisplayHarvestYearChanging.Invoke(this, new DisplayHarvestYearChangingEventArgs(displayFilterRightType));
        }

        #endregion

        #region methods

        /// <summary>
        /// With an empty third id, the format starts at SevenDecimals and becomes FiveDecimals as
        /// soon as one solution activity kind is neither cereals nor oiliferous. A solution with
        /// only those two kinds, or with none, keeps seven. Otherwise the saved format is used as
        /// is.
        /// </summary>
        private void UpdateDecimalEconomicFormatIdFromPrintingSettings(Guid thirdId, DecimalFormatEconomicPrinting decimalFormatPrintingSettings)
        {
            if (GuidHelper.IsNullOrEmpty(thirdId))
            {
                var activityTypeCollection = FunctionManagerClientHelper.GetSolutionActivityKinds();
                this.DecimalEconomicFormatId = DecimalFormatEconomicPrinting.SevenDecimals;

                foreach (var curr in activityTypeCollection)
                {
                    if (   curr.Code != EnumHelperPV.StringValueOf(ActivityKinds.CerealsSector)
                        && curr.Code != EnumHelperPV.StringValueOf(ActivityKinds.OiliferousSector))
                    {
                        this.DecimalEconomicFormatId = DecimalFormatEconomicPrinting.FiveDecimals;
                        break;
                    }
                }
            }
            else
            {
                this.DecimalEconomicFormatId = decimalFormatPrintingSettings;
            }
        }

        /// <summary>
        /// Saves the document id and the four current parameters as the economic margin printing
        /// settings, then checks the service result.
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            var economicUserSettings = new EconomicUserSettings()
            {
                SupplyCostKindId = this.SupplyCostKindId,
                HarvestPriceKindId=this.HarvestPriceKindId
            };
            var economicMarginPrintingSettings = new EconomicMarginPrintingSettings
            {
                DocumentId = this.DocumentId,
                AmountKindId = this.AmountKindId,
                DecimalFormatId = this.DecimalEconomicFormatId,
                EconomicUserSettings = economicUserSettings
            };

            BusinessResult result;
            ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveEconomicMarginPrintingSettings(economicMarginPrintingSettings, out result);
            this.CheckBusinessResult(result);
        }

        #endregion

        #region events

        /// <summary>
        /// These handlers set List level for the lookups opened from the screen; the preload in
        /// DocumentIdProperty_Changed builds its own filters instead.
        /// </summary>
        private void EconomicMarginPrintingModule_InitializeAmountKind(object sender, InitializeLookupModuleEventArgs<LookupAmountKindFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.List;
        }

        private void EconomicMarginPrintingModule_InitializeSupplyCostKind(object sender, InitializeLookupModuleEventArgs<LookupSupplyCostKindFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.List;
        }

        private void EconomicMarginPrintingModule_Initialize_LookupHarvestPrice(object sender, InitializeLookupModuleEventArgs<LookupHarvestPriceKindFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.List;
        }

        #endregion
    }

    /// <summary>
    /// Carries the right that the form applies to its default filter's harvest year override.
    /// </summary>
    public class DisplayHarvestYearChangingEventArgs
    {
        public RightType HarvestYearRightType { get; set; }

        public DisplayHarvestYearChangingEventArgs(RightType rightType)
        {
            this.HarvestYearRightType = rightType;
        }
    }
}
