/*
 * Holds the print parameters of the consumption report and keeps them in step with the chosen
 * document. The period kind, the action flags, the cost display and the supply cost kind are view
 * properties. Boolean wrappers convert the short flags for check boxes, and IsDateToDate and
 * IsHarvest map PeriodKindId. When DocumentId changes on this instance, saved settings are loaded
 * from the printing settings service and applied, and SaveSpecificParameters writes them back.
 * Printing is allowed only while the planned or realized action flag is set, and clearing both
 * raises a required-field error.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System;

namespace Lanlavik.PV.Core.Printing.ConsumptionReport
{
    public class ConsumptionReportPrintinModule : PlotSelectionPrintingModule
    {
        #region Properties

        /// <summary>
        /// Backing field for ActionGroupBoxHeader. The constructor fills it from application
        /// resources, and CheckActionStatuses attaches its error to this property.
        /// </summary>
        private string _actionGroupBoxHeader;

        public static readonly ViewValueProperty<ConsumptionReportPrintinModule, int> PeriodKindIdProperty = new ViewValueProperty<ConsumptionReportPrintinModule, int>("PeriodKindId");
        public int PeriodKindId
        {
            get { return GetValue(PeriodKindIdProperty); }
            set { SetValue(PeriodKindIdProperty, value); }
        }

        public static readonly ViewValueProperty<ConsumptionReportPrintinModule, DateTime?> StartingDateProperty = new ViewValueProperty<ConsumptionReportPrintinModule, DateTime?>("StartingDate");
        public DateTime? StartingDate
        {
            get { return GetValue(StartingDateProperty); }
            set { SetValue(StartingDateProperty, value); }
        }

        public static readonly ViewValueProperty<ConsumptionReportPrintinModule, DateTime?> EndingDateProperty = new ViewValueProperty<ConsumptionReportPrintinModule, DateTime?>("EndingDate");
        public DateTime? EndingDate
        {
            get { return GetValue(EndingDateProperty); }
            set { SetValue(EndingDateProperty, value); }
        }

        public static readonly ViewValueProperty<ConsumptionReportPrintinModule, short> IsRealizedActionProperty = new ViewValueProperty<ConsumptionReportPrintinModule, short>("IsRealizedAction");
        public short IsRealizedAction
        {
            get { return GetValue(IsRealizedActionProperty); }
            set { SetValue(IsRealizedActionProperty, value); }
        }

        public static readonly ViewValueProperty<ConsumptionReportPrintinModule, short> IsPlannedActionProperty = new ViewValueProperty<ConsumptionReportPrintinModule, short>("IsPlannedAction");
        public short IsPlannedAction
        {
            get { return GetValue(IsPlannedActionProperty); }
            set { SetValue(IsPlannedActionProperty, value); }
        }

        public static readonly ViewValueProperty<ConsumptionReportPrintinModule, int> SupplyCostKindIdProperty = new ViewValueProperty<ConsumptionReportPrintinModule, int>("SupplyCostKindId");
        public int SupplyCostKindId
        {
            get { return GetValue(SupplyCostKindIdProperty); }
            set { SetValue(SupplyCostKindIdProperty, value); }
        }

        public static readonly ViewValueProperty<ConsumptionReportPrintinModule, short> DisplayCostProperty = new ViewValueProperty<ConsumptionReportPrintinModule, short>("DisplayCost");
        public short DisplayCost
        {
            get { return GetValue(DisplayCostProperty); }
            set { SetValue(DisplayCostProperty, value); }
        }

        /// <summary>
        /// Is the selected period is the year to date to mind the printing parameters
        /// </summary>
        [DependOn("PeriodKindId")]
        public bool IsDateToDate
        {
            get
            {
                // Only PeriodKindId 1 reads true; any other value, including the initial 0, reads
                // false. Setting false writes 2, which makes IsHarvest true.
                return PeriodKindId == 1;
            }
            set
            {
                PeriodKindId = value ? 1 : 2;
            }
        }

        /// <summary>
        /// Is the selected period is the harvest to mind the printing parameters
        /// </summary>
        [DependOn("PeriodKindId")]
        public bool IsHarvest
        {
            get
            {
                // Mirrors IsDateToDate: only 2 reads true, and setting false writes 1, so the two
                // flags never both read true.
                return PeriodKindId == 2;
            }
            set
            {
                PeriodKindId = value ? 2 : 1;
            }
        }

        /// <summary>
        /// Return the starting date for the list of periods or the same day one year ago
        /// </summary>
        public DateTime? StartingDateToDate
        {
            get
            {
                // A null StartingDate yields the same day one year back. This means
                // SaveSpecificParameters never stores a null start date.
                if (StartingDate == null)
                {
                    //Start one year before today
                    int year = DateTime.Now.Year - 1;
                    int month = DateTime.Now.Month;
                    // Day 29 of February has no match in the previous year, which is not a leap
                    // year, so it becomes 28. Any other day is kept; for example, day 15 of month
                    // 6 gives day 15 of month 6 one year earlier.
                    int day = DateTime.Now.Month == 2 ? (DateTime.Now.Day == 29 ? 28 : DateTime.Now.Day) : DateTime.Now.Day;

                    return new DateTime(year, month, day);
                }
                else
                {
                    return StartingDate;
                }
            }
            set
            {
                StartingDate = value;
            }
        }

        /// <summary>
        /// Return the ending date for the list of periods or today
        /// </summary>
        public DateTime? EndingDateToDate
        {
            get
            {
                // A null EndingDate falls back to DateTime.Today, which is midnight of the current
                // day, so the default period ends today.
                if (EndingDate == null)
                {
                    //End today
                    return DateTime.Today;
                }
                else
                {
                    return EndingDate;
                }
            }
            set
            {
                EndingDate = value;
            }
        }

        /// <summary>
        /// Return the boolean corresponding to the IsPlannedAction parameter
        /// </summary>
        [DependOn("IsPlannedAction")]
        public bool IsPlannedActionBoolean
        {
            get
            {
                // Any non-zero flag reads true. The setter writes only 1 or 0, so a stored 5 reads
                // true and becomes 1 after a round trip through this property.
                if (IsPlannedAction == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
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

        /// <summary>
        /// Return the boolean corresponding to the IsRealizedAction parameter
        /// </summary>
        [DependOn("IsRealizedAction")]
        public bool IsRealizedActionBoolean
        {
            get
            {
                // Same short-to-bool mapping as IsPlannedActionBoolean: non-zero reads true, and
                // writing stores 1 or 0.
                if (IsRealizedAction == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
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
                // Any non-zero DisplayCost reads true; setting it stores 1 for true and 0 for
                // false.
                if (DisplayCost == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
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
        /// Right Type for DateToDate checkbox
        /// </summary>
        [DependOn("PeriodKindId")]
        public RightType DateToDateRightType
        {
            get
            {
                // Write only for PeriodKindId 1, the value IsDateToDate tests. Every other value,
                // including 0 before settings load, gives Read.
                if (PeriodKindId == 1)
                {
                    return RightType.Write;
                }

                return RightType.Read;
            }
        }

        public string HarvestLabel
        {
            get
            {
                // Both labels use the harvest year of the selected plot module. They differ only
                // in the resource key that the flag chooses.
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
        /// ManageDetailedDisplay sets this at the end of each DocumentId change handled by this
        /// instance.
        /// </summary>
        [DependOn("DocumentId")]
        public RightType DetailedOverrideRightType { get; private set; }

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsumptionReportPrintinModule"/> class.
        /// </summary>
        /// <param name="selectedPlotPrintingModule">The selected plot module.</param>
        public ConsumptionReportPrintinModule(SelectedPlotModule selectedPlotPrintingModule) :
            base()
        {
            // The kind is copied onto the selection module before the module is stored, so both
            // modules use the same document kind.
            DocumentKind = Common.Printing.DocumentKinds.ConsumptionReport;
            selectedPlotPrintingModule.DocumentKind = DocumentKind;
            SelectedPlotPrintingModule = selectedPlotPrintingModule;
            // Registered on the static property descriptors, so the handlers fire for every
            // instance; the document handler returns unless this module raised it.
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;

            IsPlannedActionProperty.Changed += IsPlannedActionProperty_Changed;
            IsRealizedActionProperty.Changed += IsRealizedActionProperty_Changed;

            // When the supply cost kind lookup module initializes for SupplyCostKindIdProperty,
            // its filter is switched to Level4 loading.
            UILookupModuleBase<LookupSupplyCostKindModule, LookupSupplyCostKind, EntityViewBase<LookupSupplyCostKind>, int, LookupSupplyCostKindFilter, EntityViewBase<LookupSupplyCostKindFilter>>.LookupEvents[SupplyCostKindIdProperty].Initialize += ConsumptionReportPrintinModule_Initialize;

            ActionGroupBoxHeader = ApplicationResources.Instance.GetString("Core.Printing.ConsumptionReport.ConsumptionReportPrintingForm.Actions");
        }

        private void ConsumptionReportPrintinModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyCostKindFilter> e)
        {
            e.Params.LoadingLevel = Common.LoadingLevel.Level4;
        }

        private void IsRealizedActionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, ConsumptionReportPrintinModule, short> e)
        {
            CheckActionStatuses();
        }

        private void IsPlannedActionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, ConsumptionReportPrintinModule, short> e)
        {
            CheckActionStatuses();
        }

        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            if (!object.ReferenceEquals(sender, this))
            {
                return;
            }
            // Reads the document entity for the new id from the lookup cache; its Code decides
            // below whether the supply cost kind is forced.
            var currentDoc = InstanceFor(LookupDocumentDataProvider.ContextDescription).GetEntity(e.CurrentValue);

            // During a filter preview, the user's saved economic settings supply the supply cost
            // kind. A failed result or null settings leave it unchanged.
            if (ChangeFilterPreviewExecuting)
            {
                var result = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadPrintingEconomicUserSettings(e.CurrentValue, PVContextLevel.Future);
                if (CheckBusinessResult(result))
                {
                    PrintingEconomicUserSettings printingEconomicUserSettings = result.Value;
                    if (printingEconomicUserSettings != null)
                    {
                        SupplyCostKindId = printingEconomicUserSettings.SupplyCostKindId;
                    }
                }
            }

            // A document with the consumption report code gets supply cost kind 2, overriding the
            // value just loaded from the economic settings.
            if (currentDoc.Code == Data.EnumHelper.GetDataValue(Common.Printing.DocumentCodes.ConsumptionReport))
            {
                SupplyCostKindId = 2;
            }

            BusinessResult<ConsumptionReportPrintingSettings> result2 = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadConsumptionReportPrintingSettings(e.CurrentValue, PVContextLevel.Future);
            // This block runs only when a result with a non-null value arrives and
            // CheckBusinessResult accepts it. Otherwise the previous parameters stay, and only the
            // detailed right type is refreshed.
            if (result2?.Value != null && CheckBusinessResult(result2))
            {
                var consumptionReportPrintingSettings = result2.Value;

                PeriodKindId = consumptionReportPrintingSettings.PeriodKindId;
                IsPlannedAction = consumptionReportPrintingSettings.IsPlannedAction;
                IsRealizedAction = consumptionReportPrintingSettings.IsRealizedAction;
                DisplayCost = consumptionReportPrintingSettings.DisplayCost;

                LookupSupplyCostKindFilter lookupParam = new LookupSupplyCostKindFilter();
                // Level2 governs only this preload; the lookup module itself loads at Level4
                // through the Initialize handler. The HashSet collapses equal ids, so a current id
                // of 2 and a saved id of 2 load once.
                lookupParam.LoadingLevel = Common.LoadingLevel.Level2;
                // Loads the current and the saved supply cost kinds into the lookup cache so that
                // the selected value can be displayed.
                lookupParam.IdsToLoad = new System.Collections.Generic.HashSet<int>() { SupplyCostKindId, consumptionReportPrintingSettings.EconomicUserSettings?.SupplyCostKindId ?? SupplyCostKindId };
                BusinessResult result;
                InstanceFor(LookupSupplyCostKindDataProvider.ContextDescription).InitEntities(lookupParam, out result);
                CheckBusinessResult(result);

                //Gestion de l'affichage des dates
                //Simple affichage sans forcement du renseigner des valeurs reçus car pas de sauvegarde des paramètres
                if (!ChangeFilterPreviewExecuting)
                {
                    StartingDate = null;
                    EndingDate = null;
                    if (currentDoc.Code != Data.EnumHelper.GetDataValue(Common.Printing.DocumentCodes.ConsumptionReport))
                    {
                        SupplyCostKindId = consumptionReportPrintingSettings.EconomicUserSettings.SupplyCostKindId;
                    }
                }
                else
                {
                    StartingDate = consumptionReportPrintingSettings.StartingDate;
                    EndingDate = consumptionReportPrintingSettings.EndingDate;
                }
            }

            // Runs whether or not settings were found, so the detailed right type follows every
            // document this instance switches to.
            ManageDetailedDisplay(currentDoc);
        }

        /// <summary>
        /// Generate a call for the change of vizualisation if the detailed mode is allow
        /// </summary>
        private void ManageDetailedDisplay(Common.Printing.LookupDocument currentDocument)
        {
            // The rule derives the right type from the document alone; DetailedOverrideRightType
            // exposes it for binding.
            DetailedOverrideRightType = ConsumptionReportRule.GetDetailedRightType(currentDocument);
        }

        /// <summary>
        /// Overloaded function of the base module
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            // Nothing is saved while both action flags are 0, the same state in which
            // PrintingCommandsCanExecute blocks printing.
            if (IsPlannedAction != 0 || IsRealizedAction != 0)
            {
                // Dates come from the ToDate getters, so cleared dates are saved as their computed
                // defaults rather than null. HarvestPriceKindId is fixed at 1, and only the supply
                // cost kind comes from this module.
                ConsumptionReportPrintingSettings consumptionReportPrintingSettings = new ConsumptionReportPrintingSettings
                {
                    DocumentId = DocumentId,
                    PeriodKindId = PeriodKindId,
                    StartingDate = StartingDateToDate,
                    EndingDate = EndingDateToDate,
                    IsPlannedAction = IsPlannedAction,
                    IsRealizedAction = IsRealizedAction,
                    DisplayCost = DisplayCost,
                    EconomicUserSettings = new EconomicUserSettings() { SupplyCostKindId = SupplyCostKindId, HarvestPriceKindId = 1 }
                };

                BusinessResult result;
                ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveConsumptionReportPrintingSettings(consumptionReportPrintingSettings, out result);
                CheckBusinessResult(result);
            }
        }

        /// <summary>
        /// Return the complete label for the year of the harvest period selected
        /// </summary>
        /// <returns></returns>
        public string GetHarvestLabelYear(Guid harvestId, bool dateToDate)
        {
            string harvestYear = string.Empty;

            // Converting with the invariant culture prints the year digits without a group
            // separator, whatever the user's culture is.
            LookupHarvestYear selectedHarvestYear = InstanceFor(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId);

            // When no harvest year is found, the resource string is formatted with no year text.
            if (selectedHarvestYear != null)
            {
                harvestYear = selectedHarvestYear.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            if (!dateToDate)
            {
                return ApplicationResources.Instance.GetString("Core.Printing.ConsumptionReport.ConsumptionReportPrintingForm.HarvestLabel", harvestYear);
            }
            else
            {
                return ApplicationResources.Instance.GetString("Core.Printing.ConsumptionReport.ConsumptionReportPrintingForm.DateToDate", harvestYear);
            }
        }

        /// <summary>
        /// Determines whether [is printing commands can execute].
        /// </summary>
        /// <returns></returns>
        protected override bool PrintingCommandsCanExecute()
        {
            // Printing is disabled while neither action kind is selected, before the base class
            // checks run.
            if (IsPlannedAction == 0 && IsRealizedAction == 0)
            {
                return false;
            }

            return base.PrintingCommandsCanExecute();
        }

        private void CheckActionStatuses()
        {
            var result = new BusinessResult();
            // When both flags are 0, a Required error is attached to ActionGroupBoxHeader so it
            // shows on the actions group. Otherwise earlier errors are cleared. The result is
            // checked in both cases, and it is empty on the clearing path.
            if (IsPlannedAction == 0 && IsRealizedAction == 0)
            {
                result.AddError(() => this.ActionGroupBoxHeader, Data.BusinessErrorKindsPV.FieldRef.Required, ApplicationResources.Instance.GetString("Core.Printing.ConsumptionReport.Message.ActionStatusesError"));
            }
            else
            {
                ClearBusinessResult();
            }
            this.CheckBusinessResult(result);
        }
    }
}
