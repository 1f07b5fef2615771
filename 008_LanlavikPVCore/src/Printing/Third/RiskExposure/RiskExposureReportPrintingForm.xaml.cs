/*
 * Hosts the risk exposure report print dialog: a farm labor selection sub-form shown in a content
 * presenter, a default filter panel and the printing choices, all backed by one
 * RiskExposureReportPrintingModule built around the sub-form's module. Construction order matters:
 * the sub-form must exist before the module wraps its module, and the filter module must be
 * assigned before it is bound and subscribed. Filter edits flow through the handlers into the
 * selection module, and closing is refused while the sub-form will not close.
 */
using Lanlavik.PV.Core.Printing.Third.RiskExposureReport;
using System;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;
using System.Windows;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using System.ComponentModel;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Printing.Third.RiskExposure
{
	
	public partial class RiskExposureReportPrintingForm : UIForm
	{
		
		private UIContentPresenter _selectionPresenter;
		
		public RiskExposureReportPrintingModule Module
		{
			get
			{
				return (RiskExposureReportPrintingModule) this.InternalModule;
			}
		}
		
		
		/// <summary>
		/// Passes nulls, so the filter module is created from a null settings service, without the
		/// ReadOnly option used when settings are given.
		/// </summary>
		public RiskExposureReportPrintingForm()
		{
			this.InitRiskExposureReportForm(null, null);
		}
		
		public RiskExposureReportPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
		{
			this.InitRiskExposureReportForm(mainFormatState, defaultFilterSettings);
		}
		
		private void InitRiskExposureReportForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
		{
			this.InitializeComponent();
			this.xDocumentPrintingButtonsControl.Focus();
			SelectedFarmLaborForm farmLaborSelection = this.InitializeSelectedFarmLaborPrintingForm(mainFormatState);
			this.InitializeModule(farmLaborSelection);
			base.DefaultDialogHostButton = DialogHostButton.Yes;
			if (defaultFilterSettings != null)
			{
				// Given settings put the filter panel in read-only mode at the farm context level.
				Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Farm, defaultFilterSettings, new UIModuleOption[] {UIModuleBaseOptions.ReadOnly});
			}
			else
			{
				Module.DefaultFilterModule = new InputDefaultFilterSettingsModule((ISettingsService)null);
			}
			this.xPrintingChoiceControl.DataContext = Module;
			// The module handles this event and acts only when the event's parameter is a
			// DocumentPrintingParameters.
			base.PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.FarmLaborSelectionPrintingFormPrepareParamChanged);
			base.Closing += new CancelEventHandler(this.RiskExposureReportPrintingForm_Closing);
			InitDefaultFilterModule();
		}
		
		private void RiskExposureReportPrintingForm_Closing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled when the presenter reports that its hosted content could not
			// all be closed.
			e.Cancel = !(this._selectionPresenter.CloseAll());
		}
		
		private void InitializeModule(SelectedFarmLaborForm selectedFarmLaborPrintingForm)
		{
			base.InternalModule = new RiskExposureReportPrintingModule(selectedFarmLaborPrintingForm.Module);
		}
		
		private SelectedFarmLaborForm InitializeSelectedFarmLaborPrintingForm(MainFormatState mainFormatState)
		{
			// Kept in a field so the Closing handler can ask it to close its content.
			_selectionPresenter = new UIContentPresenter(this.xSelectedEntitiesContentPresenter);
			var selectedFarmLaborPrintingForm = new SelectedFarmLaborForm(mainFormatState);
			this._selectionPresenter.Show(selectedFarmLaborPrintingForm);
			return selectedFarmLaborPrintingForm;
		}
		
		private void InitDefaultFilterModule()
		{
			this.xDefaultFilterSettingsControl.DataContext = this.Module.DefaultFilterModule;
			this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
			this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;
			this.xDefaultFilterSettingsControl.HarvestYearOverrideRightType = RightType.None;
			Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
			Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
		}
		
		private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
		{
			// Before a change is applied, the selection reloads its data with the proposed
			// settings so the list matches the new filter.
			Module.DefaultFilterChanging(e.ProposedValue);
		}
		
		private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
		{
			// Harvest year and farm groups go to both the selection module and its document
			// parameters' filter; farm ids go only to the latter.
			Module.SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId = e.ChangedFilters.HarvestYearId;
			Module.SelectedFarmLaborPrintingModule.HarvestYearId = e.ChangedFilters.HarvestYearId;
			Module.SelectedFarmLaborPrintingModule.FarmGroupIds = e.ChangedFilters.FarmGroupIds;
			Module.SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds = e.ChangedFilters.FarmGroupIds;
			Module.SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds = e.ChangedFilters.FarmIds;
		}
	}
}
