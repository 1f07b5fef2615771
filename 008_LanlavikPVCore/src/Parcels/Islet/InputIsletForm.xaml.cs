/*
 * Hosts the islet input screen: it builds the islet module with its business filter, points every
 * import and export menu item's command at this form, and clears those targets again when the form
 * closes. Text and Map display modes for diagnosis are offered only when a looked-up function
 * carries a total right, and the four diagnosis items' command parameters follow the current
 * display mode. Loading data also sorts it and puts the module's surface unit symbol into column
 * headers and detail labels. A cut request from the module opens a modal cut dialog and reports
 * back whether it ended with Ok.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.UIEntityForm;

#endregion

namespace Lanlavik.PV.Core.Parcels.Islet
{
	/// <summary>
	///     Logique d'interaction pour InputIsletForm.xaml
	/// </summary>
	public partial class InputIsletForm : UIEntityForm.UIEntityForm
	{
		/// <summary>
		/// Must run before the constructor subscribes to Module.ShowCutModale, since that
		/// subscription reads the module assigned here.
		/// </summary>
		private void InitializeModule()
		{
			// The cast on null picks the constructor overload of the filter settings module that
			// takes an ISettingsService.
			var businessFilterModule = new IsletBusinessFilterModule(new Settings.InputDefaultFilterSettingsModule((Settings.ISettingsService)null));
			Module = new InputIsletModule(businessFilterModule);
		}

		/// <inheritdoc />
		public new InputIsletModule Module
		{
			// The getter only casts InternalModule, so it returns whatever the setter stored
			// there.
			get => (InputIsletModule)InternalModule;
			set
			{
				// The same instance fills both base slots, and map mode is enabled on it before it
				// becomes InternalModule.
				InternalPVModule = value;
				InternalPVModule.IsModeMapAllowed = true;
				InternalModule = value;
			}
		}

		/// <inheritdoc />
		public InputIsletForm()
		{
			InitializeComponent();
			InitializeModule();
			// Routes each item's command to this form; InputIsletForm_Closed resets the same items
			// to null so they stop pointing at the form once it is closed.
			xImportWizardCadastralPlot.CommandTarget = this;
			xImportWizardSecondaryObject.CommandTarget = this;
			xImportTelepacIsletField_Islet.CommandTarget = this;
			xImportSHPIslet.CommandTarget = this;
			xImportTelepacIsletField_Field.CommandTarget = this;
			xImportSHPField.CommandTarget = this;
			xImportAgroEDI.CommandTarget = this;
			xImportSHPRPAIslet.CommandTarget = this;
			xImportSHPFieldFull.CommandTarget = this;
			xImportAPIASHP.CommandTarget = this;
			xImportDXFPlot.CommandTarget = this;
			xImportGeofoliaPlotAction.CommandTarget = this;
			xImportDXFIslet.CommandTarget = this;
			xImportSecondaryObjectSHP.CommandTarget = this;
			xImportSecondaryObjectDXF.CommandTarget = this;
			xImportCadastralPlotAndPlotCSV.CommandTarget = this;
			xImportCadastralPlotCSV.CommandTarget = this;
			xImportCadastralPlotSHP.CommandTarget = this;
			xImportCadastralPlotDXF.CommandTarget = this;
			xImportTelepacUpdatePlot_Plot.CommandTarget = this;
			xImportTelepacUpdatePlot_Islet.CommandTarget = this;
			xExportSecondaryObjectSHPIslet.CommandTarget = this;
			xImportWizardELMID.CommandTarget = this;
			xImportELMID.CommandTarget = this;
			xImportWizardAgateSHP.CommandTarget = this;
			xImportWizardGelan.CommandTarget = this;
			// Text and Map are added only when the function is found and its right is Total;
			// otherwise neither mode is added here.
			var diagnosisFunction = Windows.Rights.FunctionManager.Instance.GetFunction("114");
			if (diagnosisFunction != null && diagnosisFunction.RightType == Rights.RightType.Total)
			{
				AllowedDisplayDataModes.Add(Progiciel.Windows.Input.DisplayDataModesAvailables.Text);
				AllowedDisplayDataModes.Add(Progiciel.Windows.Input.DisplayDataModesAvailables.Map);
			}

			DisplayDataModeChanged += InpuntIsletForm_DisplayDataModeChanged;
			Closed += InputIsletForm_Closed;

			// The four diagnosis items get the starting mode here.
			xDiagnosisPACData.CommandParameter = CurrentDisplayDataMode;
			xDiagnosisPACMap.CommandParameter = CurrentDisplayDataMode;
			xDiagnosisPlotPACData.CommandParameter = CurrentDisplayDataMode;
			xDiagnosisPlotPACMap.CommandParameter = CurrentDisplayDataMode;

			Module.ShowCutModale += Module_ShowCutModale;
		}

		private void InputIsletForm_Closed(object sender, EventArgs e)
		{
			// Same set of items as the constructor assigns, so any item added there needs a
			// matching reset here.
			xImportWizardCadastralPlot.CommandTarget = null;
			xImportWizardSecondaryObject.CommandTarget = null;
			xImportTelepacIsletField_Islet.CommandTarget = null;
			xImportSHPIslet.CommandTarget = null;
			xImportTelepacIsletField_Field.CommandTarget = null;
			xImportSHPField.CommandTarget = null;
			xImportAgroEDI.CommandTarget = null;
			xImportSHPRPAIslet.CommandTarget = null;
			xImportSHPFieldFull.CommandTarget = null;
			xImportAPIASHP.CommandTarget = null;
			xImportDXFIslet.CommandTarget = null;
			xImportDXFPlot.CommandTarget = null;
			xImportGeofoliaPlotAction.CommandTarget = null;
			xImportSecondaryObjectSHP.CommandTarget = null;
			xImportSecondaryObjectDXF.CommandTarget = null;
			xImportCadastralPlotAndPlotCSV.CommandTarget = null;
			xImportCadastralPlotCSV.CommandTarget = null;
			xImportCadastralPlotSHP.CommandTarget = null;
			xImportCadastralPlotDXF.CommandTarget = null;
			xImportTelepacUpdatePlot_Plot.CommandTarget = null;
			xImportTelepacUpdatePlot_Islet.CommandTarget = null;
			xExportSecondaryObjectSHPIslet.CommandTarget = null;
			xImportWizardELMID.CommandTarget = null;
			xImportELMID.CommandTarget = null;
			xImportWizardAgateSHP.CommandTarget = null;
			xImportWizardGelan.CommandTarget = null;
		}

		private void InpuntIsletForm_DisplayDataModeChanged(object sender, ValueChangedEventArgs e)
		{
			// Resends the new mode so diagnosis commands always run with the mode shown at the
			// time they are invoked.
			xDiagnosisPACData.CommandParameter = CurrentDisplayDataMode;
			xDiagnosisPACMap.CommandParameter = CurrentDisplayDataMode;
			xDiagnosisPlotPACData.CommandParameter = CurrentDisplayDataMode;
			xDiagnosisPlotPACMap.CommandParameter = CurrentDisplayDataMode;
		}

		/// <inheritdoc />
		protected override Core.BusinessFilter.BusinessFilterForm GetBusinessFilterForm()
		{
			// The filter form works on the module's own BusinessFilterModule, so filter edits act
			// on the loaded data.
			return new IsletBusinessFilterForm(Module.BusinessFilterModule);
		}

		/// <inheritdoc />
		protected override bool LoadData()
		{
			// The result of the load is kept and returned as is; the sort and the header updates
			// below do not change it.
			bool result = Module.LoadData();
			Module.AddSort();

			// The unit symbol fills the resource's placeholder using invariant culture; a resource
			// text "Surface ({0})" with symbol "ha" would give "Surface (ha)".
			xIsletPlanSurface.Header = String.Format(System.Globalization.CultureInfo.InvariantCulture, ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.IsletPlanSurfaceLabel"), Module.SurfaceLookupUnit.Symbol);
			xIsletSurface.Header = String.Format(System.Globalization.CultureInfo.InvariantCulture, ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.IsletSurfaceLabel"), Module.SurfaceLookupUnit.Symbol);

			xInputIsletFormDetailControl.xIsletSurfaceUnit.Text = Module.SurfaceLookupUnit.Symbol;
			xInputIsletFormDetailControl.xIsletPlanSurfaceUnit.Text = Module.SurfaceLookupUnit.Symbol;

			return result;
		}

		private void Module_ShowCutModale(object sender, CutEventArgs e)
		{
			// The dialog opens only when the main sheet is active or map mode is off; otherwise
			// e.IsValidate is left as the caller set it.
			if (Module.IsMainSheetActive || !Module.IsMapMode)
			{
				using (var editform = new Common.UIModalForm(Module, new CutIsletControl(), ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.CutAnIslet")))
				{
					// Forced validation of the active form is switched off while the dialog is
					// open and switched back on after it closes.
					SetValue(Windows.Controls.ValidationScopeManager.CanForceValidationActiveFormProperty, false);
					// IsValidate becomes true only when the dialog closes with Ok.
					e.IsValidate = editform.ShowDialog(false) == Lanlavik.Windows.DialogResult.Ok;
					SetValue(Windows.Controls.ValidationScopeManager.CanForceValidationActiveFormProperty, true);
				}
			}
		}
	}
}
