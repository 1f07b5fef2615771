/*
 * A selected-plot sub-form is shown inside a content presenter, and an OngoingWorkPrintingModule
 * is built around that sub-form's module and bound to the printing choice and default filter
 * controls. The module holds the period kind, optional start and end dates and an optional
 * operation id as view values. It loads them from the printing settings service when the document
 * id changes and saves them in SaveSpecificParameters. Default filter events refresh the two radio
 * button labels and pass the proposed filter to the module. The constructor order matters: the
 * sub-form must exist before the module, and the module before its DefaultFilterModule is assigned
 * and bound.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Core.Printing.OngoingWork
{
	/// <summary>
	/// Interaction logic for OngoingWorkPrintingForm.xaml
	/// </summary>
	public partial class OngoingWorkPrintingForm: UIForm
	{
		#region [ Members ]

		/// <summary>
		/// Created in InitializeSelectedPlotPrintingForm. It is used again on Closing to close
		/// everything it shows.
		/// </summary>
		private UIContentPresenter _selectionPresenter;

        #endregion [ Members ]

        #region [ Properties ]

        /// <summary>
        /// Gets module
        /// </summary>
        public OngoingWorkPrintingModule Module
		{
			// Casts the base InternalModule, so it only gives this form's module after
			// InitializeModule has assigned it in the constructor.
			get { return (OngoingWorkPrintingModule)InternalModule; }
		}

        #endregion [ Properties ]

        #region [ Constructors ]

        /// <summary>
        /// Default constructor
        /// </summary>
        public OngoingWorkPrintingForm()
        : this(null, null)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="OngoingWorkPrintingForm"/> class.
        /// </summary>
        /// <param name="mainFormatState">State of the main format.</param>
		/// <param name="defaultFilterSettings">The default filter settings.</param>
        public OngoingWorkPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
		{
			InitializeComponent();

			xDocumentPrintingButtonsControl.Focus();

			// The sub-form is built first because its module is passed to the
			// OngoingWorkPrintingModule constructor in InitializeModule.
			SelectedPlotForm selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);

            InitializeModule(selectedPlotPrintingForm);

            // Toolbar buttons
            DefaultDialogHostButton = DialogHostButton.None;
			
			// DefaultFilter
            if (defaultFilterSettings != null)
			{
                // With settings supplied, the filter module works at site context level with those
                // settings and is read-only. Otherwise it is built from null.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Site, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
			}
			else
			{
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
			}

            // The printing choice control binds to the module itself, which exposes IsDateToDate,
            // IsHarvest, the date properties and the labels.
            xPrintingChoiceControl.DataContext = Module;

            // Forwards the form's PrepareParamChanged event to the module's handler.
            PrepareParamChanged += Module.PlotSelectionPrintingForm_PrepareParamChanged;
            Closing += OngoingWorkPrintingForm_Closing;

			// Must run after DefaultFilterModule is assigned, because it binds to that instance
			// and subscribes to its events.
			InitDefaultFilterModule();
		}

		/// <summary>
		/// Initializes selected plot printing form.
		/// </summary>
		/// <param name="mainFormatState">State of the main format.</param>
		/// <param name="defaultFilterSettings">The default filter settings.</param>
		/// <returns>SelectedPlotPrintingForm</returns>
        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
		{
			_selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

			SelectedPlotForm selectedPlotPrintingForm = null;

            // If showing the sub-form fails, the already constructed sub-form is disposed before
            // the exception is rethrown. If its constructor throws, the variable is still null and
            // nothing is disposed.
            try
			{
                selectedPlotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(selectedPlotPrintingForm);
			}
			catch
			{
                if (selectedPlotPrintingForm != null)
				{
                    selectedPlotPrintingForm.Dispose();
				}
                throw;
			}
            return selectedPlotPrintingForm;
        }

		/// <summary>
		/// Initializes the module.
		/// </summary>
        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            InternalModule = new OngoingWorkPrintingModule(selectedPlotPrintingForm.Module);
        }

		private void OngoingWorkPrintingForm_Closing(object sender, CancelEventArgs e)
		{
			// The close is cancelled whenever the presenter's CloseAll returns false.
			e.Cancel = !_selectionPresenter.CloseAll();
		}

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            // The company and farm group parts of the filter control get RightType.None as their
            // override right type.
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
            Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
        }

        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // Both radio labels are rebuilt from the new harvest year id. The first uses the
            // harvest wording and the second the date-to-date wording.
            ExtendedRadioButton_1.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, false);
            ExtendedRadioButton_2.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, true);
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // The proposed filter value reaches the module before the change is applied.
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        #endregion [ Constructors ]
    }

    /// <summary>
    /// OngoingWorkPrintingModule
    /// </summary>
    public class OngoingWorkPrintingModule: PlotSelectionPrintingModule
	{
		#region [ Properties ]

		/// <summary>
		/// Each descriptor backs the property of the same name below through GetValue and SetValue.
		/// Its name string is what the DependOn attributes refer to.
		/// </summary>
		public static readonly ViewValueProperty<OngoingWorkPrintingModule, Int32> PeriodKindIdProperty = new ViewValueProperty<OngoingWorkPrintingModule, Int32>("PeriodKindId");
		public static readonly ViewValueProperty<OngoingWorkPrintingModule, Nullable<DateTime>> StartingDateProperty = new ViewValueProperty<OngoingWorkPrintingModule, Nullable<DateTime>>("StartingDate");
		public static readonly ViewValueProperty<OngoingWorkPrintingModule, Nullable<DateTime>> EndingDateProperty = new ViewValueProperty<OngoingWorkPrintingModule, Nullable<DateTime>>("EndingDate");
		public static readonly ViewValueProperty<OngoingWorkPrintingModule, Nullable<Guid>> OperationIdProperty = new ViewValueProperty<OngoingWorkPrintingModule, Nullable<Guid>>("OperationId");

		/// <summary>
        /// Gets or sets Operation Period Kind Id
        /// </summary>
        public Int32 PeriodKindId
		{
			get { return GetValue(PeriodKindIdProperty); }
			set { SetValue(PeriodKindIdProperty, value); }
		}

        /// <summary>
        /// Gets or sets Date from
        /// </summary>
        public Nullable<DateTime> StartingDate
        {
            get { return GetValue(StartingDateProperty); }
            set { SetValue(StartingDateProperty, value); }
        }

        /// <summary>
        /// Gets or sets Date to
        /// </summary>
        public Nullable<DateTime> EndingDate
        {
            get { return GetValue(EndingDateProperty); }
            set { SetValue(EndingDateProperty, value); }
        }

        /// <summary>
        /// Gets or sets Operation
        /// </summary>
        public Nullable<Guid> OperationId
        {
            get { return GetValue(OperationIdProperty); }
            set { SetValue(OperationIdProperty, value); }
        }

		/// <summary>
		/// Gets DateToDate right type
		/// </summary>
		[DependOn("PeriodKindId")]
		public RightType DateToDateRightType
		{
			// The date fields are editable only for period kind 1. Any other value, including the
			// Int32 default of 0, makes them read-only.
			get { return (PeriodKindId == 1) ? RightType.Override : RightType.ReadOnly; }
		}

		/// <summary>
		/// Indicates if OperationPeriod is set to DateToDate
		/// </summary>
		[DependOn("PeriodKindId")]
		public Boolean IsDateToDate
		{
			get { return (PeriodKindId == 1); }
			// True selects kind 1 and false selects kind 2, and IsHarvest mirrors this. The two
			// flags are opposite for kinds 1 and 2, but both are false for any other kind.
			set { PeriodKindId = (value) ? 1 : 2; }
		}

		/// <summary>
		/// Indicates if OperationPeriod is set to Harvest
		/// </summary>
		[DependOn("PeriodKindId")]
		public Boolean IsHarvest
		{
			get { return (PeriodKindId == 2); }
			set { PeriodKindId = (value) ? 2 : 1; }
		}

		/// <summary>
		/// Gets or sets StartingDateFilter
		/// </summary>
		[DependOn("StartingDate")]
		public Nullable<DateTime> StartingDateToDate
		{
			get
			{
				if (!StartingDate.HasValue)
				{
					// With no stored start date, the default is the same calendar day one year
					// earlier. February 29 maps to the 28th because the previous year is not a
					// leap year: 29 Feb 2024 gives 28 Feb 2023. DateTime.Now is read separately
					// for each part.
					Int32 year = DateTime.Now.Year - 1;
					Int32 month = DateTime.Now.Month;
					Int32 day = ((DateTime.Now.Month == 2) && DateTime.Now.Day == 29) ? 28 : DateTime.Now.Day;

					DateTime startingDate = new DateTime(year, month, day);

					return startingDate;
				}
				else
				{
					return StartingDate;
				}
			}

			set { StartingDate = value; }
		}

		/// <summary>
		/// Gets or sets EndingDateFilter
		/// </summary>
		[DependOn("EndingDate")]
		public Nullable<DateTime> EndingDateToDate
		{
			get
			{
				if (!EndingDate.HasValue)
				{
					// With no stored end date, the default is today at midnight. It is computed on
					// each read, so it follows the clock.
					DateTime endingDate = DateTime.Today;

					return endingDate;
				}
				else
				{
					return EndingDate;
				}
			}

			set { EndingDate = value; }
		}

		/// <summary>
		/// Return Harvest year with sold <year>
		/// </summary>
		public String HarvestLabel
		{
			get
			{
				// Both labels use the harvest year id of the selected-plot sub-module.
				return GetHarvestLabelYear(SelectedPlotPrintingModule.HarvestYearId, false);
			}
		}

		/// <summary>
		/// Return Date to Date year with sold <year>
		/// </summary>
		public String DateToDateLabel
		{
			get
			{
				return GetHarvestLabelYear(SelectedPlotPrintingModule.HarvestYearId, true);
			}
		}

		public String GetHarvestLabelYear(Guid harvestId, Boolean dateToDate)
		{
			String label = String.Empty;
			// If no harvest is found for the id, the label stays String.Empty and is still passed
			// to the resource format.
			LookupHarvestYear harvest = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId);
			if (harvest != null)
			{
				// The year is formatted with the invariant culture so no culture-specific digit
				// grouping applies.
				label = harvest.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}

			if (dateToDate == false)
			{
				// The year label is inserted into the localized harvest text. The date-to-date
				// branch uses a different resource key with the same argument.
				return Lanlavik.ApplicationResources.Instance.GetString("Core.Printing.OngoingWork.OngoingWorkPrintingForm.HarvestLabel", label);
			}
			else
			{
				return Lanlavik.ApplicationResources.Instance.GetString("Core.Printing.OngoingWork.OngoingWorkPrintingForm.DateToDate", label);
			}
		}
		#endregion [ Properties ]

		#region [ Constructors ]

        /// <summary>
        /// Initializes a new instance of the <see cref="OngoingWorkPrintingModule"/> class.
        /// </summary>
		/// <param name="selectedPlotPrintingModule">The selected plot printing module.</param>
        public OngoingWorkPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
		{
			// The same document kind is set on this module and on the sub-module so that both work
			// on the same document type.
			DocumentKind = DocumentKinds.ProductsPrintingServiceData;

			selectedPlotPrintingModule.DocumentKind = DocumentKind;
			SelectedPlotPrintingModule = selectedPlotPrintingModule;
			// Loading saved parameters for a document is driven by this event handler.
			DocumentIdProperty.Changed += DocumentIdProperty_Changed;
			// Operation lookups for OperationId are configured by InitializeLookupOperation when
			// they initialize.
			LookupOperationModule.LookupEvents[OperationIdProperty].Initialize += InitializeLookupOperation;
		}

        #endregion [ Constructors ]

        #region [ Private methods ]

        /// <summary>
        /// Document id changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
		private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
		{
			LookupDocumentDataProvider lookupDocumentDataProvider = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription);
			lookupDocumentDataProvider.GetEntity(e.CurrentValue);

            // Loads the saved settings for the newly selected document id at site level.
            BusinessResult<OngoingWorkPrintingSettings> result = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadOngoingWorkPrintingSettings(e.CurrentValue, PVContextLevel.Site);
            // Settings are applied only when the result carries a value and CheckBusinessResult
            // passes. Otherwise the current values stay as they are.
            if ((result?.Value != null) && CheckBusinessResult(result) == true)
			{
                OngoingWorkPrintingSettings printingSettings = result.Value;

                this.PeriodKindId = printingSettings.PeriodKindId;
                this.OperationId = printingSettings.OperationId;

                // DateFilter use filters from default parameter if not set.
                if (!ChangeFilterPreviewExecuting)
                {
                    // When no filter preview is executing, the dates are cleared. The
                    // StartingDateToDate and EndingDateToDate getters then fall back to their
                    // computed defaults instead of the saved dates.
                    this.StartingDate = null;
                    this.EndingDate = null;
                }
                else
                {
                    this.StartingDate = printingSettings.StartingDate;
                    this.EndingDate = printingSettings.EndingDate;
                }

                BusinessResult loadOperationResult;
                // The operation filter loads only the saved operation at standard level. With no
                // operation, an empty id set is passed.
                LookupOperationFilter filter = new LookupOperationFilter() 
				{ 
					DataKinds = (DataKinds.Runtime),
                    LoadingLevel = LoadingLevel.Standard,
                    IdsToLoad = ((OperationId == null) ? new HashSet<Guid>() : new HashSet<Guid>() { OperationId.Value })
                };

				InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntities(filter, out loadOperationResult);

				// The operation load result is merged into the settings result, so the final check
				// reports failures from both calls.
				result.Merge(loadOperationResult);
			}

            // Runs whether or not the settings were applied, so a failed or empty load is still
            // checked.
            CheckBusinessResult(result);
		}

		/// <summary>
		/// Saves specifics printing module parameters 
		/// </summary>
		protected override void SaveSpecificParameters()
		{
            // Save parameters
            OngoingWorkPrintingSettings printingSettings = new OngoingWorkPrintingSettings
            {
                DocumentId = DocumentId,
                PeriodKindId = PeriodKindId,
                StartingDate = StartingDateToDate,
                EndingDate = EndingDateToDate,
                OperationId = OperationId
            };

            // The dates are saved through the StartingDateToDate and EndingDateToDate getters. An
            // unset start date is therefore stored as the computed date one year back, and an
            // unset end date as today, rather than null.
            ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveOngoingWorkPrintingSettings(printingSettings, out BusinessResult result);
            CheckBusinessResult(result);
		}

		private void InitializeLookupOperation(object sender, InitializeLookupModuleEventArgs<LookupOperationFilter> e)
		{
			// Every operation lookup is restricted to support kind 1, list loading level, full
			// operation info and runtime data.
			e.Params.SupportKindId = 1;
			e.Params.LoadingLevel = LoadingLevel.List;
			e.Params.OperationInfoLevels = OperationInfoLevels.Full;
			e.Params.DataKinds = (DataKinds.Runtime);
		}

        #endregion [ Private methods ]
    }
}
