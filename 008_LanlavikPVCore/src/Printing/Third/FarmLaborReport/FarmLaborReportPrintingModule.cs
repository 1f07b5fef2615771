/*
 * Backs the farm labor report printing form. Period kind, page break kind, date range and plot
 * display are view properties, and several Is and RightType properties are derived from them.
 * Changing the document id reloads the user's saved report settings and the document entity, then
 * sets those values and the rights for page breaks and detailed display. Saving writes the values
 * back, with null dates replaced by defaults. The prepare-param handler fills the selected farm
 * labor module with ids, farm groups and harvest year and loads its data, and building a print
 * task can force a landscape layout for one document.
 */
namespace Lanlavik.PV.Core.Printing.Third.FarmLaborReport
{
    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Core.List.HarvestYear;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Core.Printing.Third.FarmLaborSelection;
    using Lanlavik.Windows.Data;
    using Lanlavik.PV.Core.Printing.FarmLaborReport;
    using Lanlavik.Windows;
    using PrintingSettingsService = Engine.Printing.PrintingSettingsService;
    using PVPrintingTaskPVParameters = Engine.Printing.PrintingTaskPVParameters;
    using ThirdPrintingTaskPVParameters = Engine.Printing.PrintingTaskPVParameters;
    using PageBreakKind = Lanlavik.PV.Engine.Printing.LaborReportPageBreakKind;

    public class FarmLaborReportPrintingModule : FarmLaborSelectionPrintingModule
    {
        /// <summary>
        /// Registered view properties behind the wrapper properties below; each wrapper reads and
        /// writes through GetValue and SetValue with its own property.
        /// </summary>
        public static readonly ViewValueProperty<FarmLaborReportPrintingModule, short> PageBreakKindIdProperty =
            new ViewValueProperty<FarmLaborReportPrintingModule, short>("PageBreakKindId");

        public static readonly ViewValueProperty<FarmLaborReportPrintingModule, DateTime?> StartingDateProperty =
            new ViewValueProperty<FarmLaborReportPrintingModule, DateTime?>("StartingDate");

        public static readonly ViewValueProperty<FarmLaborReportPrintingModule, DateTime?> EndingDateProperty =
            new ViewValueProperty<FarmLaborReportPrintingModule, DateTime?>("EndingDate");

        public static readonly ViewValueProperty<FarmLaborReportPrintingModule, int> PeriodKindIdProperty =
            new ViewValueProperty<FarmLaborReportPrintingModule, int>("PeriodKindId");

        public static readonly ViewValueProperty<FarmLaborReportPrintingModule, bool> DisplayPlotsProperty =
            new ViewValueProperty<FarmLaborReportPrintingModule, bool>("DisplayPlots");

        public short PageBreakKindId
        {
            get
            {
                return GetValue<short>(PageBreakKindIdProperty);
            }
            set
            {
                SetValue(PageBreakKindIdProperty, value);
            }
        }

        public DateTime? StartingDate
        {
            get
            {
                return GetValue<DateTime?>(StartingDateProperty);
            }
            set
            {
                SetValue(StartingDateProperty, value);
            }
        }

        public DateTime? EndingDate
        {
            get
            {
                return GetValue<DateTime?>(EndingDateProperty);
            }
            set
            {
                SetValue(EndingDateProperty, value);
            }
        }

        public FarmLaborReportPrintingModule(SelectedFarmLaborModule selectedFarmLaborPrintingModule)
        {
            // The document kind is set on both this module and the selected farm labor module, so
            // the two agree before any document is chosen.
            DocumentKind = DocumentKinds.FarmLaborReport;
            selectedFarmLaborPrintingModule.DocumentKind = DocumentKind;
            SelectedFarmLaborPrintingModule = selectedFarmLaborPrintingModule;
            // From here on, every DocumentId change reloads the saved settings through
            // DocumentIdProperty_Changed.
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
        }

        void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Engine.Printing.DocumentParametersBase, DocumentPrintingModuleBase<Engine.Printing.DocumentParametersBase>, Guid> e)
        {
            // The entity is looked up by the new id. When it is null, both the by-plot check and
            // the detailed display rule are skipped.
            LookupDocument entity = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.CurrentValue);

            BusinessResult<PrintingSettingsService.FarmLaborReportPrintingSettings> checkResult = ServiceProviderHelper<PrintingSettingsService.IPrintingSettingsService>.Instance.LoadFarmLaborReportPrintingSettings(e.CurrentValue, PVContextLevel.User);
            CheckBusinessResult(checkResult);
            // Settings are applied only when a result with a value comes back. Otherwise the
            // current period, plots, page break and dates stay as they were.
            if (checkResult is not null && checkResult.Value is not null)
            {
                PrintingSettingsService.FarmLaborReportPrintingSettings farmLaborReportPrintingSettings = checkResult.Value;
                PeriodKindId = farmLaborReportPrintingSettings.PeriodKindId;
                DisplayPlots = farmLaborReportPrintingSettings.DisplayPlots;


                // The by-plot report forces NoBreak with a Required page break right. Every other
                // document takes the saved page break and keeps it Modifiable.
                if (entity is not null && entity.Code == EnumHelperPV.StringValueOf(DocumentCodes.FarmLaborReportByPlot))
                {
                    PageBreakKindId = (short)PageBreakKind.NoBreak;
                    PageBreakRightType = RightType.Required;
                }
                else
                {
                    PageBreakKindId = farmLaborReportPrintingSettings.PageBreak;
                    PageBreakRightType = RightType.Modifiable;
                }

                // Saved dates are restored only while the filter preview is executing. Otherwise
                // both dates are cleared, so StartingDateToDate and EndingDateToDate fall back to
                // their defaults.
                if (!ChangeFilterPreviewExecuting)
                {
                    StartingDate = null;
                    EndingDate = null;
                }
                else
                {
                    StartingDate = farmLaborReportPrintingSettings.StartingDate;
                    EndingDate = farmLaborReportPrintingSettings.EndingDate;
                }
            }
            if (entity is not null)
            {
                // This runs even when no settings came back, as long as the document entity was
                // found.
                ManageDetailedDisplay(entity.Code);
            }
        }

        void ManageDetailedDisplay(string code)
        {
            // The right comes from FarmLaborReportRule for the given document code.
            DetailedOverrideRightType = FarmLaborReportRule.GetDetailedRightType(code);
        }

        /// <summary>
        /// Recomputed only when a document entity is found for a new DocumentId.
        /// </summary>
        [DependOn(nameof(DocumentId))]
        public RightType DetailedOverrideRightType { get; private set; }

        protected override void SaveSpecificParameters()
        {
            // Dates go through the ToDate properties, so a null start is saved as today minus 366
            // days and a null end is saved as today.
            PrintingSettingsService.FarmLaborReportPrintingSettings settings = new PrintingSettingsService.FarmLaborReportPrintingSettings
            {
                DocumentId = DocumentId,
                PeriodKindId = PeriodKindId,
                PageBreak = PageBreakKindId,
                StartingDate = StartingDateToDate,
                EndingDate = EndingDateToDate,
                DisplayPlots = DisplayPlots
            };
            ServiceProviderHelper<PrintingSettingsService.IPrintingSettingsService>.Instance.SaveFarmLaborReportPrintingSettings(settings, out BusinessResult checkResult);
            CheckBusinessResult(checkResult);
        }

        public void FarmLaborSelectionPrintingFormPrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // Any payload that is not DocumentPrintingParameters is ignored.
            if (e.Param != null && e.Param is DocumentPrintingParameters)
            {
                DocumentPrintingParameters documentPrintingParameters = (DocumentPrintingParameters)e.Param;
                // This runs ahead of the document lookup initialisation, as in the supply
                // selection module.
                InitSpecificParameters(documentPrintingParameters);
                InitializeLookupDocumentPrinting(documentPrintingParameters.DocumentCode);
                SelectedFarmLaborPrintingModule.DocumentParameters = SelectedFarmLaborPrintingModule.InitializeDocumentParametersBase(documentPrintingParameters);
                // With no incoming selection and at least one default farm group, the selection is
                // rebuilt from the first group only; otherwise the incoming ids are used as they
                // stand. For example, default groups G1 and G2 with an empty selection select
                // every non-external farm third of G1 loaded at the FarmLabor level.
                if (documentPrintingParameters.SelectedIds.Count == 0 && SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count > 0)
                {
                    LookupThirdFilter filter = new LookupThirdFilter();
                    filter.FarmGroupIds = new List<Guid> { SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0] };
                    filter.DataKinds = DataKinds.Cld;
                    filter.LoadingLevel = LoadingLevel.FarmLabor;
                    filter.ThirdCategories = ThirdCategories.Farm;
                    filter.FarmExternalThird = false;
                    BusinessResult<IEnumerable<LookupThird>> checkResult = InstanceFor<Core.Third.LookupThirdDataProvider>(Core.Third.LookupThirdDataProvider.Description).GetEntities(filter);
                    // If the lookup fails, SelectedIds keeps the value it had before this call.
                    if (CheckBusinessResult(checkResult))
                    {
                        IEnumerator<LookupThird> enumerator =  checkResult.Value.GetEnumerator();
                        // A new list replaces the old one and is then filled with every returned
                        // id, in enumeration order.
                        SelectedFarmLaborPrintingModule.SelectedIds = new List<Guid>();
                        while (enumerator.MoveNext())
                        {
                            SelectedFarmLaborPrintingModule.SelectedIds.Add(enumerator.Current.Id);
                        }
                    }
                }
                else
                {
                    SelectedFarmLaborPrintingModule.SelectedIds = documentPrintingParameters.SelectedIds;
                }
                // Farm groups and harvest year are copied from the default filter settings before
                // loading, so LoadData uses the same values as the document parameters.
                SelectedFarmLaborPrintingModule.FarmGroupIds = SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds;
                SelectedFarmLaborPrintingModule.HarvestYearId = SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;
                SelectedFarmLaborPrintingModule.LoadData();
            }
        }

        protected override PVPrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            ThirdPrintingTaskPVParameters printingTaskPVParameters = base.InitializePrintingTaskPVParameters();
            // Only this one fixed document id asks the service about piece-work operations; for
            // any other document the base parameters are returned unchanged.
            if (Equals(DocumentId, new Guid("CEBCD1D9-6035-4FC8-B210-68D5E1715DE3")))
            {
                BusinessResult checkResultActionsWithPieceWork;
                Engine.Printing.DalFilters.FarmLaborReportFilter filter = new Engine.Printing.DalFilters.FarmLaborReportFilter();
                filter.FarmLaborIds = SelectedFarmLaborPrintingModule.SelectedIds;
                filter.PeriodKindId = PeriodKindId;
                // Value cannot fail here because the ToDate getters never return null: a null
                // start becomes today minus 366 days and a null end becomes today.
                filter.EndingDate = EndingDateToDate.Value;
                filter.StartingDate = StartingDateToDate.Value;
                filter.HarvestYearId = printingTaskPVParameters.DocumentParameters.DefaultFilterSettings.HarvestYearId;
                filter.SelectedFarmIds = printingTaskPVParameters.DocumentParameters.DefaultFilterSettings.FarmIds;
                bool hasActionsWithPieceWork = ServiceProviderHelper<Core.Third.FarmLabor.IInputFarmLaborService>.Instance.HasActionsWithPieceWorkOperation(filter, out checkResultActionsWithPieceWork);
                CheckBusinessResult(checkResultActionsWithPieceWork);
                // When the service reports any action with a piece-work operation, the landscape
                // flag is forced to 1; otherwise it is left as the base set it.
                if (hasActionsWithPieceWork)
                {
                    printingTaskPVParameters.DocumentParameters.IsMultiFormLandscapeForced = 1;
                }
            }
            return printingTaskPVParameters;
        }

        public int PeriodKindId
        {
            get { return GetValue<int>(PeriodKindIdProperty); }
            set { SetValue(PeriodKindIdProperty, value); }
        }

        public bool DisplayPlots
        {
            get { return GetValue<bool>(DisplayPlotsProperty); }
            set { SetValue(DisplayPlotsProperty, value); }
        }

        /// <summary>
        /// PeriodKindId 2 reads as IsHarvest. Setting it to true stores 2 and setting it to false
        /// stores 1, so IsHarvest and IsDateToDate act as a pair. Any value other than 1 or 2 makes
        /// both false.
        /// </summary>
        [DependOn(nameof(PeriodKindId))]
        public bool IsHarvest { get => (PeriodKindId == 2); set => PeriodKindId = value ? 2 : 1; }

        [DependOn(nameof(PeriodKindId))]
        public bool IsDateToDate { get => (PeriodKindId == 1); set => PeriodKindId = value ? 1 : 2; }

        /// <summary>
        /// PeriodKindId 1 leaves the dates Modifiable; any other value, such as 2, marks them
        /// Required.
        /// </summary>
        [DependOn(nameof(PeriodKindId))]
        public RightType DateToDateRightType
        {
            get
            {
                if (PeriodKindId == 1)
                {
                    return RightType.Modifiable;
                }
                return RightType.Required;
            }
        }

        /// <summary>
        /// Set by DocumentIdProperty_Changed: Required for the by-plot document and Modifiable
        /// otherwise, but only when settings were loaded.
        /// </summary>
        [DependOn(nameof(DocumentId))]
        public RightType PageBreakRightType { get; set; }

        /// <summary>
        /// A null starting date falls back to today minus 366 days. Together with EndingDateToDate,
        /// an empty range therefore spans the 366 days up to today.
        /// </summary>
        [DependOn(nameof(StartingDate))]
        public DateTime? StartingDateToDate
        {
            get
            {
                if (StartingDate == null)
                {
                    return DateTime.Today.AddDays(-366);
                }
                return StartingDate;
            }

            set
            {
                StartingDate = value;
            }
        }

        [DependOn(nameof(EndingDate))]
        public DateTime? EndingDateToDate
        {
            // A null ending date falls back to today, giving the end of the default range.
            get
            {
                if (EndingDate == null)
                {
                    return DateTime.Today;
                }
                return EndingDate;
            }

            set
            {
                EndingDate = value;
            }
        }

    /// <summary>
    /// NoBreak and BreakEachFarm form a pair. Clearing IsNothing selects BreakEachFarm, clearing
    /// IsEachFarm selects NoBreak, and any other page break kind makes both false.
    /// </summary>
    [DependOn(nameof(PageBreakKindId))]
        public bool IsNothing { get => (PageBreakKindId == (short)PageBreakKind.NoBreak); set => PageBreakKindId = value ? (short)PageBreakKind.NoBreak : (short)PageBreakKind.BreakEachFarm; }

        [DependOn(nameof(PageBreakKindId))]
        public bool IsEachFarm { get => (PageBreakKindId == (short)PageBreakKind.BreakEachFarm); set => PageBreakKindId = value ? (short)PageBreakKind.BreakEachFarm : (short)PageBreakKind.NoBreak; }

        public string HarvestLabel
        {
            get
            {
                // The default filter's current harvest year is used when it is set; otherwise the
                // selected module's harvest year is used.
                if (DefaultFilterModule.CurrentItem is not null && !DefaultFilterModule.CurrentItem.HarvestYearId.IsNullOrEmpty())
                {
                    return GetHarvestLabelYear(DefaultFilterModule.CurrentItem.HarvestYearId);
                }
                return GetHarvestLabelYear(SelectedFarmLaborPrintingModule.HarvestYearId);
            }
        }

        public string GetHarvestLabelYear(Guid harvestId)
        {
            // With no selected module, or no harvest year entity for the id, the label is
            // formatted with an empty year.
            string yearLabel = string.Empty;
            if (SelectedFarmLaborPrintingModule != null)
            {
                LookupHarvestYear entity = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId);
                if (entity != null)
                {
                    // The year is formatted with the invariant culture before it is placed into
                    // the resource string.
                    yearLabel = entity.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return ApplicationResources.Instance.GetString("Core.Printing.Equipment.EquipmentPrintingForm.HarvestLabel",
                yearLabel);
        }
    }
}
