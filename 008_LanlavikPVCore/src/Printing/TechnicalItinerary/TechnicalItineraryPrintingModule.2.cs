/*
 * Holds the options of the technical itinerary printing document: the period kind with its dates,
 * and two flags for planned and realized actions that are stored as shorts and shown as booleans.
 * The constructor links the module to the plot selection module, gives both modules the itinerary
 * document kind, and subscribes to changes of the document id and of both flags. A document change
 * loads the user-level settings into the properties. Each flag change checks again that at least
 * one action kind is chosen, and printing stays blocked until one is. Settings are saved only when
 * at least one flag is set.
 */
using System;
using System.Globalization;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Printing.TechnicalItinerary
{
    public class TechnicalItineraryPrintingModule : PlotSelectionPrintingModule
    {

        #region Dependency Properties

        public static readonly ViewValueProperty<TechnicalItineraryPrintingModule, int> PeriodKindIdProperty = new ViewValueProperty<TechnicalItineraryPrintingModule, int>("PeriodKindId");


        public static readonly ViewValueProperty<TechnicalItineraryPrintingModule, DateTime?> StartingDateProperty = new ViewValueProperty<TechnicalItineraryPrintingModule, DateTime?>("StartingDate");


        public static readonly ViewValueProperty<TechnicalItineraryPrintingModule, DateTime?> EndingDateProperty = new ViewValueProperty<TechnicalItineraryPrintingModule, DateTime?>("EndingDate");


        public static readonly ViewValueProperty<TechnicalItineraryPrintingModule, short> IsRealizedActionProperty = new ViewValueProperty<TechnicalItineraryPrintingModule, short>("IsRealizedAction");


        public static readonly ViewValueProperty<TechnicalItineraryPrintingModule, short> IsPlannedActionProperty = new ViewValueProperty<TechnicalItineraryPrintingModule, short>("IsPlannedAction");

        #endregion

        #region Constructor

        public TechnicalItineraryPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
            : base()
        {
            this.DocumentKind = Common.Printing.DocumentKinds.Itinerary;
            // The selection module gets the same document kind as this module.
            selectedPlotPrintingModule.DocumentKind = this.DocumentKind;
            SelectedPlotPrintingModule = selectedPlotPrintingModule;

            var documentId = (UpdatablePropertyDescriptor<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid>)DocumentIdProperty;
            documentId.Changed += DocumentIdProperty_Changed;

            // Both action flags use the same validation, so switching either one on or off
            // refreshes the error.
            var isPlannedAction = (UpdatablePropertyDescriptor<DocumentParametersBase, TechnicalItineraryPrintingModule, short>)IsPlannedActionProperty;
            isPlannedAction.Changed += IsPlannedActionProperty_Changed;

            var isRealizedAction = (UpdatablePropertyDescriptor<DocumentParametersBase, TechnicalItineraryPrintingModule, short>)IsRealizedActionProperty;
            isRealizedAction.Changed += IsRealizedActionProperty_Changed;

            // This header text is also the target of the action error that CheckActionStatuses
            // adds.
            this.ActionGroupBoxHeader = ApplicationResources.Instance.GetString("Core.Printing.TechnicalItinerary.TechnicalItineraryPrintingForm.Actions");
        }
        #endregion

        #region Property

        public int PeriodKindId
        {
            get { return GetValue(PeriodKindIdProperty); }
            set { SetValue(PeriodKindIdProperty, value); }
        }

        public DateTime? StartingDate
        {
            get
            {
                return GetValue(StartingDateProperty);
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
                return GetValue(EndingDateProperty);
            }
            set
            {
                SetValue(EndingDateProperty, value);
            }
        }

        public short IsRealizedAction
        {
            get
            {
                return GetValue(IsRealizedActionProperty);
            }
            set
            {
                SetValue(IsRealizedActionProperty, value);
            }
        }


        public short IsPlannedAction
        {
            get
            {
                return GetValue(IsPlannedActionProperty);
            }
            set
            {
                SetValue(IsPlannedActionProperty, value);
            }
        }

        [Lanlavik.Data.DependOn("PeriodKindId")]
        public bool IsDateToDate
        {
            get
            {
                return PeriodKindId == 1;
            }
            set
            {
                // Setting false selects kind 2, and IsHarvest mirrors this, so the two act as
                // exclusive choices over PeriodKindId.
                PeriodKindId = value == true ? 1 : 2;
            }
        }

        [Lanlavik.Data.DependOn("PeriodKindId")]
        public bool IsHarvest
        {
            get
            {
                return PeriodKindId == 2;
            }
            set
            {
                PeriodKindId = value == true ? 2 : 1;
            }
        }

        public DateTime? StartingDateToDate
        {
            get
            {
                // When no start date is stored, the default is the same day one year earlier. On
                // 29 February day 28 is used, because the previous year has no such day and the
                // DateTime constructor would throw.
                if(StartingDate == null)
                {
                    int year = DateTime.Now.Year - 1;
                    int month = DateTime.Now.Month;
                    int day = DateTime.Now.Month == 2 && DateTime.Now.Day == 29 ? 28 : DateTime.Now.Day;
                    return new DateTime(year, month, day);
                }
                return StartingDate;
            }
            set
            {
                StartingDate = value;
            }
        }

        public DateTime? EndingDateToDate
        {
            get
            {
                if (EndingDate == null)
                {
                    // An empty end date defaults to today.
                    return DateTime.Today;
                }
                return EndingDate;
            }
            set
            {
                EndingDate = value;
            }
        }


        [Lanlavik.Data.DependOn("IsPlannedAction")]
        public bool IsPlannedActionBoolean
        {
            get
            {
                // Any non-zero value counts as set, while writing through this property stores
                // only 0 or 1.
                return IsPlannedAction == 0 ? false : true;
            }
            set
            {
                if(value == true)
                {
                    IsPlannedAction = 1;
                }
                else
                {
                    IsPlannedAction = 0;
                }
            }
        }

        [Lanlavik.Data.DependOn("IsRealizedAction")]
        public bool IsRealizedActionBoolean
        {
            get
            {
                return IsRealizedAction == 0 ? false : true;
            }
            set
            {
                if (value == true)
                {
                    IsRealizedAction = 1;
                }
                else
                {
                    IsRealizedAction = 0;
                }
            }
        }

        /// <summary>
        /// The dates are required only in date-to-date mode, which is kind 1.
        /// </summary>
        [Lanlavik.Data.DependOn("PeriodKindId")]
        public RightType DateToDateRightType
        {
            get
            {
                if (PeriodKindId == 1)
                {
                    return RightType.Required;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Both labels show the harvest year of the plot selection and differ only in the resource
        /// string they use.
        /// </summary>
        public string HarvestLabel
        {
            get
            {
                return GetHarvestLabelYear(this.SelectedPlotPrintingModule.HarvestYearId, false);
            }
        }

        public string DateToDateLabel
        {
            get
            {
                return GetHarvestLabelYear(this.SelectedPlotPrintingModule.HarvestYearId, true);
            }
        }

        private string _actionGroupBoxHeader;
        public string ActionGroupBoxHeader
        {
            get
            {
                return _actionGroupBoxHeader;
            }
            set
            {
                _actionGroupBoxHeader = value;
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Changes to either flag run the same check.
        /// </summary>
        private void IsRealizedActionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, TechnicalItineraryPrintingModule, short> e)
        {
            this.CheckActionStatuses();
        }

        private void IsPlannedActionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, TechnicalItineraryPrintingModule, short> e)
        {
            this.CheckActionStatuses();
        }

        private void DocumentIdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            this.InstanceFor<LookupDocumentDataProvider>
            (LookupDocumentDataProvider.ContextDescription).GetEntity
            (e.CurrentValue);

            // Loads the user-level settings saved for the newly selected document.
            BusinessResult<Lanlavik.PV.Engine.Printing.PrintingSettingsService.TechnicalItineraryPrintingSettings> result = ServiceProviderHelper<Lanlavik.PV.Engine.Printing.PrintingSettingsService.IPrintingSettingsService>.Instance.LoadTechnicalItineraryPrintingSettings(e.CurrentValue, Common.Settings.PVContextLevel.User);

            this.CheckBusinessResult(result);

            // If the load fails or returns nothing, the current values are kept.
            if (result?.Value != null)
            {
                Lanlavik.PV.Engine.Printing.PrintingSettingsService.TechnicalItineraryPrintingSettings parameters = result.Value;

                // The period kind and both action flags are copied as they were saved.
                this.PeriodKindId = parameters.PeriodKindId;
                this.IsPlannedAction = parameters.IsPlannedAction;
                this.IsRealizedAction = parameters.IsRealizedAction;

                // Outside a filter preview the dates are cleared so the ToDate defaults apply.
                // During a preview the saved dates are restored.
                if (!this.ChangeFilterPreviewExecuting)
                {
                    this.StartingDate = null;
                    this.EndingDate = null;
                }
                else
                {
                    this.StartingDate = parameters.StartingDate;
                    this.EndingDate = parameters.EndingDate;
                }
            }
        }

        protected override void SaveSpecificParameters()
        {
            // When both flags are off nothing is saved, which matches the rule that printing
            // cannot run then.
            if (IsPlannedAction != 0 || IsRealizedAction != 0)
            {
                // The ToDate properties are used here, so an empty date is saved as its default
                // whatever the period kind.
                Lanlavik.PV.Engine.Printing.PrintingSettingsService.TechnicalItineraryPrintingSettings parameters = new Lanlavik.PV.Engine.Printing.PrintingSettingsService.TechnicalItineraryPrintingSettings
                {
                    DocumentId = DocumentId,
                    PeriodKindId = PeriodKindId,
                    StartingDate = this.StartingDateToDate,
                    EndingDate = this.EndingDateToDate,
                    IsPlannedAction = IsPlannedAction,
                    IsRealizedAction = IsRealizedAction
                };

                BusinessResult result;

                ServiceProviderHelper<Lanlavik.PV.Engine.Printing.PrintingSettingsService.IPrintingSettingsService>.Instance.SaveTechnicalItineraryPrintingSettings(parameters, out result);

                // Errors from the save go through the module's business result handling.
                this.CheckBusinessResult(result);
            }
        }

        /// <summary>
        /// Looks up the harvest by id and formats its year with the invariant culture into one of
        /// two resource strings: the date-to-date caption when dateToDate is true, and the harvest
        /// caption otherwise. If the harvest is not found, the year in the text is empty.
        /// </summary>
        public string GetHarvestLabelYear(Guid harvestId, bool dateToDate)
        {
            string label = string.Empty;

            var harvest = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId);

            if (harvest != null)
            {
                label = harvest.YearId.ToString(CultureInfo.InvariantCulture);
            }

            if (!dateToDate)
            {
                return ApplicationResources.Instance.GetString("Core.Printing.TechnicalItinerary.TechnicalItineraryPrintingForm.HarvestLabel", label);
            }
            else
            {
                return ApplicationResources.Instance.GetString("Core.Printing.TechnicalItinerary.TechnicalItineraryPrintingForm.DateToDate", label);
            }
        }

        protected override bool PrintingCommandsCanExecute()
        {
            // Printing needs at least one action kind, and only when one is set does the base rule
            // decide.
            if(IsPlannedAction == 0 && IsRealizedAction == 0)
            {
                return false;
            }

            return base.PrintingCommandsCanExecute();
        }

        private void CheckActionStatuses()
        {
            BusinessResult result = new BusinessResult();

            // The error is attached to ActionGroupBoxHeader, so it shows on the action group
            // rather than on either flag.
            if (IsPlannedAction == 0 && IsRealizedAction == 0)
            {
                result.AddError(() => this.ActionGroupBoxHeader, BusinessErrorKindsPV.FieldRef.Required, ApplicationResources.Instance.GetString("Core.Printing.TechnicalItinerary.Message.ActionStatusesError"));
            }
            else
            {
                // When at least one flag is set, the previous result is cleared, which removes the
                // action error before the empty result is checked.
                this.ClearBusinessResult();
            }

            this.CheckBusinessResult(result);
        }

        #endregion
    }
}
