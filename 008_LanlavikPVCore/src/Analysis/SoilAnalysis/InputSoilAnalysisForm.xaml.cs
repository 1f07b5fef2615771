/*
 * Sets up a soil analysis entry form: the constructor builds an InputSoilAnalysisModule over a
 * business filter module, hooks the grid's copy-from-previous-row event, and makes the form the
 * command target of the import and export buttons. The map display mode is added only when
 * function "114" exists and has Access rights. Copying a laboratory value from the previous row is
 * checked against the current row's farm group. Loading data resets the detail tabs and loads the
 * module at file level.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
	public partial class InputSoilAnalysisForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm
	{
		#region constructeur
		
		public InputSoilAnalysisForm()
		{
			InitializeComponent(); 
			InitializeModule();
			Closed += InputSoilAnalysisForm_Closed;
			
			// Lets the handler below stop a previous row's laboratory from being copied into the
			// current row.
			xSoilAnalysisList.PreviousDataValueCopying += XSoilAnalysisList_PreviousDataValueCopying;
			
			var function = FunctionManager.Instance.GetFunction("114");

			if (function != null && function.RightType == Lanlavik.Rights.RightType.Access)
				AllowedDisplayDataModes.Add(Lanlavik.Progiciel.Windows.Input.DisplayDataModesAvailables.Map);

			xImportSecondaryObjectDXF.CommandTarget = this;
			xImportSecondaryObjectSHP.CommandTarget = this;
			xImportSoilAnalysisAurea.CommandTarget = this;
			xImportSoilAnalysisGalys.CommandTarget = this;
			xExportSecondaryObjectSHPSoilAnalysis.CommandTarget = this;
			xImportWizardELMID.CommandTarget = this;
			xImportELMID.CommandTarget = this;
		}
		
		private void XSoilAnalysisList_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
		{
			var column = e.CurrentColumn;
			var currentLaboratoryIdColumn = "Description.LaboratoryId";

			// Only the laboratory column is checked, and other columns are left to the grid.
			// Handled is set when there is no previous row, its laboratory is null, the current
			// row has no farm group, or the module reports that the laboratory is not in that farm
			// group.
			if (DataGridColumnHelper.GetBindingPath(column) == currentLaboratoryIdColumn)
			{
				var previousAnalysis = (SoilAnalysisView)e.PreviousItem;
				if (previousAnalysis != null)
				{
					if (previousAnalysis.Description.LaboratoryId == null)
					{
						e.Handled = true;
						return;
					}
				}
				else
				{
					e.Handled = true;
					return;
				}
				var currentAnalysis = e.CurrentItem as SoilAnalysisView;
				if (GuidHelper.IsNullOrEmpty(currentAnalysis.Description.FarmGroupId))
				{
					e.Handled = true;
					return;
				}
				if (!(currentAnalysis.Module as InputSoilAnalysisModule).IsLaboratoryInFarmGroup(previousAnalysis.Description.LaboratoryId.Value, currentAnalysis.Description.FarmGroupId))
					e.Handled = true;
			}
		}

		void InputSoilAnalysisForm_Closed(object sender, EventArgs e)
		{
			xImportWizardELMID.CommandTarget = null;
			xImportELMID.CommandTarget = null;
		}

		#endregion 
		#region module

		private void InitializeModule()
		{
			var filterModule = new SoilAnalysisBusinessFilterModule(new InputDefaultFilterSettingsModule(null));
			Module = new InputSoilAnalysisModule(filterModule);
		}
		
		public new InputSoilAnalysisModule Module
		{
			get
			{
				return (InputSoilAnalysisModule)InternalModule;
			}
			// Stores the module in both base slots and enables map mode on it, and the getter
			// casts InternalModule back.
			set
			{
				InternalPVModule = value;
				InternalPVModule.IsModeMapAllowed = true;
				InternalModule = value;
			}
		}

		#endregion 
		#region data
		
		protected override bool LoadData ()
		{
			// Returns the detail view to its first tab before reloading.
			xInputSoilAnalysisDetailControl.xSoilAnalysisTabControl.SelectedIndex = 0;
			Module.LoadData(SoilAnalysisInfoLevels.File);
			return true;
		}
		
		#endregion 
	}
}
