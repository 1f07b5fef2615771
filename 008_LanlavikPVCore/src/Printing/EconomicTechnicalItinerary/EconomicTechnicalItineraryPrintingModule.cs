/*
 * Gathers, loads and saves the print options of one document kind over the plots chosen in a
 * SelectedPlotModule: period mode and dates, planned and realized action flags, cost display,
 * amount kind, supply cost kind and decimal format. Each option is stored through
 * GetValue/SetValue on a static view value property, and boolean and date wrapper properties adapt
 * those raw values for binding. A DocumentId change loads the saved settings for that document
 * from the printing settings service and fills the options. SaveSpecificParameters writes them
 * back, and InitializePrintingTaskPVParameters can force landscape before printing. A change to
 * either action flag re-runs the check that at least one is set.
 */
using Lanlavik.Rights;
using System;
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System.Collections.Generic;
using Lanlavik.Windows.Rights;
using System.Globalization;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;

using PrintingSettingsService = Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Progiciel.Data.Licence;

namespace Lanlavik.PV.Core.Printing.EconomicTechnicalItinerary
{
    /// <summary>
    /// The constructor wires the plot module, the lookup initializers and the property change
    /// handlers, so an instance needs a non-null SelectedPlotModule to be built.
    /// </summary>
    public class EconomicTechnicalItineraryPrintingModule : PlotSelectionPrintingModule
    {
        #region Fields

        /// <summary>
        /// Holds a localized header set in the constructor; CheckActionStatuses also uses
        /// ActionGroupBoxHeader as the target of its error, so the message is shown against the
        /// actions group.
        /// </summary>
        private string _actionGroupBoxHeader;

        /// <summary>
        /// PeriodKindId 1 is read as date-to-date and 2 as harvest by IsDateToDate and IsHarvest;
        /// any other value makes both wrappers false.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, int> PeriodKindIdProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, int>("PeriodKindId");
        /// <summary>
        /// A null StartingDate or EndingDate means "use the default"; StartingDateToDate and
        /// EndingDateToDate substitute the defaults, and a DocumentId change outside filter preview
        /// resets both to null.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, DateTime?> StartingDateProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, DateTime?>("StartingDate");
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, DateTime?> EndingDateProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, DateTime?>("EndingDate");
        /// <summary>
        /// These Int16 flags are treated as booleans: the wrappers read any nonzero value as true
        /// and write back 1 or 0, while the landscape check compares against 1 exactly.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, Int16> IsRealizedActionProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, Int16>("IsRealizedAction");
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, Int16> IsPlannedActionProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, Int16>("IsPlannedAction");
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, Int16> DisplayCostProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, Int16>("DisplayCost");
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, int> AmountKindIdProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, int>("AmountKindId");
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, int> SupplyCostKindIdProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, int>("SupplyCostKindId");
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, DecimalFormatEconomicPrinting> DecimalEconomicFormatIdProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EconomicTechnicalItineraryPrintingModule, DecimalFormatEconomicPrinting>("DecimalEconomicFormatId");

        #endregion

        #region Properties
        
        public int PeriodKindId
        {
            get { return GetValue(PeriodKindIdProperty); }
            set { SetValue(PeriodKindIdProperty, value); }
        }

        public DateTime? StartingDate
        {
            get { return GetValue(StartingDateProperty); }
            set { SetValue(StartingDateProperty, value); }
        }

        public DateTime? EndingDate
        {
            get { return GetValue(EndingDateProperty); }
            set { SetValue(EndingDateProperty, value); }
        }

        public Int16 IsRealizedAction
        {
            get { return GetValue(IsRealizedActionProperty); }
            set { SetValue(IsRealizedActionProperty, value); }
        }

        public Int16 IsPlannedAction
        {
            get { return GetValue(IsPlannedActionProperty); }
            set { SetValue(IsPlannedActionProperty, value); }
        }

        public Int16 DisplayCost
        {
            get { return GetValue(DisplayCostProperty); }
            set { SetValue(DisplayCostProperty, value); }
        }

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

        public DecimalFormatEconomicPrinting DecimalEconomicFormatId
        {
            get { return GetValue(DecimalEconomicFormatIdProperty); }
            set { SetValue(DecimalEconomicFormatIdProperty, value); }
        }

        /// <summary>
        /// Setting true stores 1 and setting false stores 2, so IsDateToDate and IsHarvest act as a
        /// radio pair; DependOn lets bindings refresh both when PeriodKindId changes.
        /// </summary>
        [DependOn("PeriodKindId")]
        public bool IsDateToDate
        { 
            get { return PeriodKindId == 1; } 
            set { PeriodKindId = (value ? 1 : 2); } 
        }
        [DependOn("PeriodKindId")]
        public bool IsHarvest
        { 
            get { return PeriodKindId == 2; } 
            set { PeriodKindId = (value ? 2 : 1); } 
        }

        /// <summary>
        /// Defaults to the same day one year before today, built from year, month and day, so the
        /// time part is midnight.
        /// </summary>
        [DependOn("StartingDate")]
        public DateTime? StartingDateToDate
        {
            get
            {
                if (!this.StartingDate.HasValue)
                {
                    // The DateTime constructor throws for 29 February in a year with no such day,
                    // so when today is 29 February the 28th of the previous year is used instead.
                    return new DateTime(DateTime.Now.Year - 1, DateTime.Now.Month, (DateTime.Now.Month == 2 && DateTime.Now.Day == 29) ? 28 : DateTime.Now.Day);
                }
                else
                {
                    return this.StartingDate;
                }
            }
            // The setter writes straight through, so a value equal to the default is still stored
            // as an explicit date.
            set { this.StartingDate = value; }
        }

        [DependOn("EndingDate")]
        public DateTime? EndingDateToDate
        {
            get
            {
                if (!this.EndingDate.HasValue)
                {
                    // Defaults to today at midnight, which gives a one-year window together with
                    // the StartingDateToDate default.
                    return DateTime.Today;
                }
                else
                {
                    return this.EndingDate;
                }
            }
            set { this.EndingDate = value; }
        }

        [DependOn("IsPlannedAction")]
        public bool IsPlannedActionBoolean
        {
            get
            {
                if (IsPlannedAction == 0) { return false; } else { return true; }
            }
            set
            {
                if (value)
                {
                    IsPlannedAction = 1;
                }
                else
                {
                    IsPlannedAction = 0;
                }
            }
        }

        [DependOn("IsRealizedAction")]
        public bool IsRealizedActionBoolean
        {
            get
            {
                if (IsRealizedAction == 0) { return false; } else { return true; }
            }
            set
            {
                if (value)
                {
                    IsRealizedAction = 1;
                }
                else
                {
                    IsRealizedAction = 0;
                }
            }
        }

        [DependOn("DisplayCost")]
        public bool DisplayCostBoolean
        {
            get
            {
                if (DisplayCost == 0) { return false; } else { return true; }
            }
            set
            {
                if (value)
                {
                    DisplayCost = 1;
                }
                else
                {
                    DisplayCost = 0;
                }
            }
        }

        /// <summary>
        /// The date fields are writable only in date-to-date mode; in harvest mode or with any
        /// other PeriodKindId they are read-only.
        /// </summary>
        [DependOn("PeriodKindId")]
        public RightType DateToDateRightType
        {
            get
            {
                if (PeriodKindId == 1) { return RightType.Write; } else { return RightType.Read; }
            }
        }

        /// <summary>
        /// Both labels resolve the year from SelectedPlotPrintingModule.HarvestYearId through
        /// GetHarvestLabelYear on every get and differ only in the resource key used.
        /// </summary>
        public string HarvestLabel
        {
            get
            {
                return GetHarvestLabelYear(SelectedPlotPrintingModule.HarvestYearId, false);
            }
        }

        public string DateToDateLabel
        {
            get
            {
                return GetHarvestLabelYear(SelectedPlotPrintingModule.HarvestYearId, true);
            }
        }

        public string ActionGroupBoxHeader
        {
            get { return _actionGroupBoxHeader; }
            set { _actionGroupBoxHeader = value; }
        }

        /// <summary>
        /// Chained through DisplayCostBoolean, which depends on DisplayCost, so the cost options
        /// become read-only whenever DisplayCost is 0.
        /// </summary>
        [DependOn("DisplayCostBoolean")]
        public RightType CostOptionRightType
        {
            get
            {
                if (DisplayCostBoolean) { return RightType.Write; } else { return RightType.Read; }
            }
        }

        #endregion

        /// <summary>
        /// DocumentKind is set before it is copied to the plot module so both carry the same kind;
        /// the handlers are attached to the static property descriptors, not to instance values.
        /// </summary>
        public EconomicTechnicalItineraryPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            DocumentKind = DocumentKinds.EconomicTechnicalItineraryForm;
            selectedPlotPrintingModule.DocumentKind = DocumentKind;
            SelectedPlotPrintingModule = selectedPlotPrintingModule;
            LookupAmountKindModule.LookupEvents[AmountKindIdProperty].Initialize += AmountKindIdLoader_Initialize;
            LookupSupplyCostKindModule.LookupEvents[SupplyCostKindIdProperty].Initialize += SupplyCostKindIdLoader_Initialize;
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
            IsRealizedActionProperty.Changed += IsRealizedActionProperty_Changed;
            IsPlannedActionProperty.Changed += IsPlannedActionProperty_Changed;
            ActionGroupBoxHeader = ApplicationResources.Instance.GetString("Core.Printing.EconomicTechnicalItinerary.EconomicTechnicalItineraryPrintingForm.Actions");
        }

        #region Compute Option

        /// <summary>
        /// Returns None when function "143" is absent or has RightType None, and Write for every
        /// other right type, including Read; SaveSpecificParameters repeats this test to zero
        /// DisplayCost.
        /// </summary>
        public static RightType ComputeParameterOverrideRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("143") == null || FunctionManager.Instance.GetFunction("143").RightType == RightType.None)
                {
                    return RightType.None;
                }
                else
                {
                    return RightType.Write;
                }
            }
        }

        #endregion

        #region Common

        /// <summary>
        /// Makes the supply cost kind lookup load at Partial level, the same level used when these
        /// kinds are preloaded after a DocumentId change.
        /// </summary>
        void SupplyCostKindIdLoader_Initialize(object sender, InitializeLookupModuleEventArgs<Common.Economic.LookupSupplyCostKindFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Partial;
        }

        /// <summary>
        /// Makes the amount kind lookup load at Partial level, while the preload after a DocumentId
        /// change fetches only the current id at Light level.
        /// </summary>
        void AmountKindIdLoader_Initialize(object sender, InitializeLookupModuleEventArgs<LookupAmountKindFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Partial;
        }

        /// <summary>
        /// The year stays an empty string when no harvest year entity matches harvestId, and the
        /// resource is then formatted with that empty year; InvariantCulture keeps the year free of
        /// group separators.
        /// </summary>
        public string GetHarvestLabelYear(Guid harvestId, bool dateToDate)
        {
            string year = string.Empty;
            LookupHarvestYear lookupHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId);
            if (lookupHarvestYear != null)
            {
                year = lookupHarvestYear.YearId.ToString(CultureInfo.InvariantCulture);
            }
            if (!dateToDate)
            {
                return ApplicationResources.Instance.GetString("Core.Printing.EconomicTechnicalItinerary.EconomicTechnicalItineraryPrintingForm.HarvestLabel", year);
            }
            else
            {
                return ApplicationResources.Instance.GetString("Core.Printing.EconomicTechnicalItinerary.EconomicTechnicalItineraryPrintingForm.DateToDate", year);
            }
        }

        /// <summary>
        /// Builds a fresh result each time: with both flags at 0 it adds a Required error keyed on
        /// ActionGroupBoxHeader; otherwise it clears the existing business result first, so a later
        /// flag set to 1 removes an earlier error.
        /// </summary>
        private void CheckActionStatuses()
        {
            BusinessResult businessResult = new BusinessResult();
            if (IsPlannedAction == 0 && IsRealizedAction == 0)
            {
                businessResult.AddError<string>(() => ActionGroupBoxHeader, BusinessErrorKindsPV.FieldRef.Required, ApplicationResources.Instance.GetString("Core.Printing.EconomicTechnicalItinerary.Message.ActionStatusesError"));
            }
            else
            {
                ClearBusinessResult();
            }
            CheckBusinessResult(businessResult);
        }

        #endregion

        #region Events

        /// <summary>
        /// Runs on every IsRealizedAction change, so clearing the last set flag raises the error at
        /// once and setting either flag clears it.
        /// </summary>
        private void IsRealizedActionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, EconomicTechnicalItineraryPrintingModule, Int16> e)
        {
            CheckActionStatuses();
        }

        private void IsPlannedActionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, EconomicTechnicalItineraryPrintingModule, Int16> e)
        {
            CheckActionStatuses();
        }

        /// <summary>
        /// Loads the saved settings for the new document at PVContextLevel.MySelf, fills the
        /// options from them, then preloads the amount kind and supply cost kind lookups, merging
        /// every error into one result reported at the end.
        /// </summary>
        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.CurrentValue);

            BusinessResult<PrintingSettingsService.EconomicTechnicalItineraryPrintingSettings> businessResult = ServiceProviderHelper<PrintingSettingsService.IPrintingSettingsService>.Instance.LoadEconomicTechnicalItineraryPrintingSettings(e.CurrentValue, PVContextLevel.MySelf);
            // During a filter preview the supply cost kind comes from the user's economic
            // settings; outside it, it is taken from the itinerary settings further down.
            if (ChangeFilterPreviewExecuting)
            {
                BusinessResult<PrintingEconomicUserSettings> businessResultEconomicUserSettings = ServiceProviderHelper<PrintingSettingsService.IPrintingSettingsService>.Instance.LoadPrintingEconomicUserSettings(e.CurrentValue, PVContextLevel.MySelf);
                if (CheckBusinessResult(businessResultEconomicUserSettings))
                {
                    PrintingEconomicUserSettings printingEconomicUserSettings = businessResultEconomicUserSettings.Value;
                    if (printingEconomicUserSettings != null)
                    {
                        SupplyCostKindId = printingEconomicUserSettings.SupplyCostKindId;
                    }
                }
            }
            // When no settings value is returned, the options keep their current values and only
            // the service result is reported.
            if (businessResult?.Value != null)
            {
                if (CheckBusinessResult(businessResult))
                {
                    PrintingSettingsService.EconomicTechnicalItineraryPrintingSettings economicTechnicalItineraryPrintingSettings = businessResult.Value;
                    PeriodKindId = economicTechnicalItineraryPrintingSettings.PeriodKindId;
                    IsPlannedAction = economicTechnicalItineraryPrintingSettings.IsPlannedAction;
                    IsRealizedAction = economicTechnicalItineraryPrintingSettings.IsRealizedAction;
                    AmountKindId = economicTechnicalItineraryPrintingSettings.AmountKindId;
                    DisplayCost = economicTechnicalItineraryPrintingSettings.DisplayCost;

                    // Display DecimalEconomicFormats
                    if (GuidHelper.IsNullOrEmpty(economicTechnicalItineraryPrintingSettings.ThirdId))
                    {
                        // Compute default format with solution license
                        ActivityCollection activities = FunctionManagerClientHelper.GetSolutionActivityKinds();
                        // Starts at NoPrecision and switches to ExtendPrecision at the first
                        // activity whose code is neither GCVIC nor GCVPLUSIC; for example only
                        // GCVIC keeps NoPrecision, GCVIC plus any other code gives
                        // ExtendPrecision, and an empty collection keeps NoPrecision.
                        DecimalEconomicFormatId = DecimalFormatEconomicPrinting.NoPrecision;
                        foreach (Activity activity in activities)
                        {
                            if (activity.Code != EnumHelperPV.StringValueOf(ActivityKinds.GCVIC) && activity.Code != EnumHelperPV.StringValueOf(ActivityKinds.GCVPLUSIC))
                            {
                                DecimalEconomicFormatId = DecimalFormatEconomicPrinting.ExtendPrecision;
                                break;
                            }
                        }
                    }
                    else
                    {
                        DecimalEconomicFormatId = economicTechnicalItineraryPrintingSettings.DecimalFormatId;
                    }

                    // Outside a filter preview the dates are reset to null so the one-year
                    // defaults apply; during a preview the saved dates are restored.
                    if (!ChangeFilterPreviewExecuting)
                    {
                        StartingDate = null;
                        EndingDate = null;
                        SupplyCostKindId = economicTechnicalItineraryPrintingSettings.EconomicUserSettings.SupplyCostKindId;
                    }
                    else
                    {
                        StartingDate = economicTechnicalItineraryPrintingSettings.StartingDate;
                        EndingDate = economicTechnicalItineraryPrintingSettings.EndingDate;
                    }

                    // Only the current AmountKindId is loaded, at Light level, while all supply
                    // cost kinds are fetched at Partial level.
                    LookupAmountKindFilter amountKindFilter = new LookupAmountKindFilter
                    {
                        IdsToLoad = new HashSet<int> { AmountKindId },
                        LoadingLevel = LoadingLevel.Light
                    };

                    BusinessResult loadDataResult;
                    LookupSupplyCostKindFilter supplyCostKindFilter = new LookupSupplyCostKindFilter
                    {
                        LoadingLevel = LoadingLevel.Partial
                    };

                    InstanceFor<PV.Core.Economic.LookupAmountKindDataProvider>(PV.Core.Economic.LookupAmountKindDataProvider.ContextDescription).InitEntities(amountKindFilter, out loadDataResult);
                    // Merging keeps lookup loading errors in the same result that
                    // CheckBusinessResult reports after the settings branch.
                    businessResult.Merge(loadDataResult);

                    InstanceFor<PV.Core.Economic.LookupSupplyCostKindDataProvider>(PV.Core.Economic.LookupSupplyCostKindDataProvider.ContextDescription).GetEntities(supplyCostKindFilter, out loadDataResult);

                    businessResult.Merge(loadDataResult);
                }
            }
            CheckBusinessResult(businessResult);
        }

        #endregion

        /// <summary>
        /// Saves only when at least one action flag is set, which matches the rule in
        /// CheckActionStatuses; with both at 0 nothing is written and no error is raised here.
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            if (IsPlannedAction != 0 || IsRealizedAction != 0)
            {
                // Dates are taken from the wrappers, whose getters return the stored date when it
                // has a value and a default otherwise, so Value always has a date;
                // HarvestPriceKindId is always saved as 1.
                PrintingSettingsService.EconomicTechnicalItineraryPrintingSettings economicTechnicalItineraryPrintingSettings = new PrintingSettingsService.EconomicTechnicalItineraryPrintingSettings
                {
                    DocumentId = DocumentId,
                    PeriodKindId = PeriodKindId,
                    StartingDate = StartingDateToDate.Value,
                    EndingDate = EndingDateToDate.Value,
                    IsPlannedAction = IsPlannedAction,
                    IsRealizedAction = IsRealizedAction,
                    AmountKindId = AmountKindId,
                    EconomicUserSettings = new EconomicUserSettings
                    {
                        SupplyCostKindId = SupplyCostKindId,
                        HarvestPriceKindId = 1
                    },
                    DisplayCost = DisplayCost,
                    DecimalFormatId = DecimalEconomicFormatId
                };
                // Only the saved copy is changed; the DisplayCost property of this module keeps
                // its value.
                if (FunctionManager.Instance.GetFunction("143") == null || FunctionManager.Instance.GetFunction("143").RightType == RightType.None)
                {
                    economicTechnicalItineraryPrintingSettings.DisplayCost = 0;
                }
                BusinessResult options;
                ServiceProviderHelper<PrintingSettingsService.IPrintingSettingsService>.Instance.SaveEconomicTechnicalItineraryPrintingSettings(economicTechnicalItineraryPrintingSettings, out options);
                CheckBusinessResult(options);
            }
        }

        /// <summary>
        /// Starts from the base parameters and changes them only for the one document id shown here
        /// and only when DisplayCost is exactly 1.
        /// </summary>
        protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            PrintingTaskPVParameters printingTaskPVParameters = base.InitializePrintingTaskPVParameters();

            // Retrieve printing task parameters to be able to force landscape if there'is action with piece work operation
            if (DocumentId.Equals(new Guid("AEDF593A-9136-4745-BD78-E12150FA69F3")) && DisplayCost == 1)
            {
                // The harvest year comes from the base parameters' DefaultFilterSettings and the
                // plots from SelectedPlotPrintingModule.SelectedIds.
                ActionsByPlotPrintingFilter actionsByPlotPrintingFilter = new ActionsByPlotPrintingFilter
                {
                    DisplayCost = DisplayCost == 1,
                    StartingDate = StartingDateToDate.Value,
                    EndingDate = EndingDateToDate.Value,
                    PeriodKindId = PeriodKindId,
                    HarvestYearId = printingTaskPVParameters.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    PlotIds = SelectedPlotPrintingModule.SelectedIds,
                    ActionStatuses = new List<int>()
                };
                // Planned actions map to status 2 and realized actions to status 1; with both
                // flags at 0 the list stays empty.
                if (IsPlannedAction == 1)
                {
                    actionsByPlotPrintingFilter.ActionStatuses.Add(2);
                }
                if (IsRealizedAction == 1)
                {
                    actionsByPlotPrintingFilter.ActionStatuses.Add(1);
                }

                BusinessResult businessResult;
                // Any service error is reported before the answer is used; when no piece work
                // operation is found the orientation from the base parameters is left unchanged.
                bool hasPieceWorkOperation = ServiceProviderHelper<IInputPlotService>.Instance.HasActionsWithPieceWorkOperation(actionsByPlotPrintingFilter, out businessResult);
                CheckBusinessResult(businessResult);
                if (hasPieceWorkOperation)
                {
                    // Force landscape printing orientation
                    printingTaskPVParameters.DocumentParameters.IsMultiFormLandscapeForced = 1;
                }
            }
            return printingTaskPVParameters;
        }
    }
}
