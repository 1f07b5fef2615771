/*
 * Backs the cadastral plot selection printing dialog and decides whether printing is possible from
 * the selected plot module's current items. When the form raises its parameter event, it copies
 * the preview flag, prepares the document lookup, and builds document parameters. It then loads
 * the selected plots, filtered by the farms and harvest year of the default filter. When a print
 * task is built, it attaches the selected ids under the LookupCadastralPlot concept and points the
 * task at the current document. The harvest year handlers move the default filter's harvest year
 * backward or forward through the harvest year lookup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Printing.CadastralPlotSelection
{
	public class CadastralPlotSelectionPrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
	{
		#region constructor

		public CadastralPlotSelectionPrintingModule()
		{
		}

		/// <summary>
		/// Chains to the parameterless constructor and then sets the selected plot module.
		/// </summary>
		public CadastralPlotSelectionPrintingModule(SelectedCadastralPlotModule selectedCadastralPlotPrintingModule) : this()
		{
			SelectedCadastralPlotPrintingModule = selectedCadastralPlotPrintingModule;
		}

		#endregion

		#region properties

		/// <summary>
		/// Only PrintingCommandsCanExecute checks this for null; the other members use it directly.
		/// </summary>
		public SelectedCadastralPlotModule SelectedCadastralPlotPrintingModule { get; set; }


		public bool ChangeFilterPreviewExecuting { get; set; }

		#endregion

		#region functions

		protected override bool PrintingCommandsCanExecute()
		{
			// Short-circuits, so a null module or empty CurrentItems disables the print commands
			// before the base check runs.
			return SelectedCadastralPlotPrintingModule != null && SelectedCadastralPlotPrintingModule.CurrentItems.Count > 0 && base.PrintingCommandsCanExecute();
		}

		public void CadastralPlotSelectionPrintingForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
		{
			//Affectation du paramatre
			if ((e.Param != null) && (e.Param is DocumentPrintingParameters))
			{
				DocumentPrintingParameters tmpParam = (DocumentPrintingParameters)e.Param;
				// InitSpecificParameters runs first to take the preview flag. The FarmIds and
				// HarvestYearId lines read DocumentParameters, so the assignment before them must
				// come first. LoadData comes last, after the ids, farms and harvest year are set.
				InitSpecificParameters(tmpParam);
				InitializeLookupDocumentPrinting(tmpParam.DocumentCode);
				SelectedCadastralPlotPrintingModule.DocumentParameters = SelectedCadastralPlotPrintingModule.InitializeDocumentParametersBase(tmpParam);
				SelectedCadastralPlotPrintingModule.SelectedIds = tmpParam.SelectedIds;
				SelectedCadastralPlotPrintingModule.FarmIds = SelectedCadastralPlotPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds;
				SelectedCadastralPlotPrintingModule.HarvestYearId = SelectedCadastralPlotPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;
				SelectedCadastralPlotPrintingModule.LoadData();
			}
		}

		protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
		{
			PrintingTaskPVParameters res = base.InitializePrintingTaskPVParameters();

			// The ids come from the selection that the parameter event stored on the selected plot
			// module.
			List<Guid> selectedIds = SelectedCadastralPlotPrintingModule.SelectedIds;
			res.DocumentParameters = SelectedCadastralPlotPrintingModule.DocumentParameters;


			SelectedConceptParameters selectedCadastralPlotes = new SelectedConceptParameters()
			{
				ReportConceptKind = ReportConceptKinds.LookupCadastralPlot,
				SelectedIds = selectedIds
			};

			// A new dictionary replaces any existing one, so the cadastral plot selection is the
			// only concept in the task.
			res.DocumentParameters.DataContext = null;
			res.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
			res.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.LookupCadastralPlot, selectedCadastralPlotes);
			res.TaskPVId = DocumentId;
			// DocumentIds ends up with exactly one entry, the current DocumentId.
			res.DocumentParameters.DocumentIds = new List<Guid> { DocumentId };
			res.ChangeFilterPreviewExecuting = ChangeFilterPreviewExecuting;

			return res;
		}

		protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
		{
			ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
		}

		public InputDefaultFilterSettingsModule DefaultFilterModule { get; set; }

		/// <summary>
		/// Reloads with the proposed settings as they are, not with DefaultFilterModule's current
		/// item.
		/// </summary>
		public void DefaultFilterChanging(DefaultFilterSettings proposedDefaultFilterSettings)
		{
			SelectedCadastralPlotPrintingModule.LoadData(proposedDefaultFilterSettings);
		}

		private void SetCurrentHarvestYearId(Guid harvestYearId)
		{
			// BeginEdit is called only when the year actually changes, so choosing the current
			// year leaves the item untouched.
			if (DefaultFilterModule.CurrentItem.HarvestYearId != harvestYearId)
			{
				DefaultFilterModule.CurrentItem.BeginEdit();
				DefaultFilterModule.CurrentItem.HarvestYearId = harvestYearId;
			}
		}

		private void NavigationCanExecute(CanExecuteRoutedEventArgs e, NavigationMode navigateMode)
		{
			bool navigationState = false;
			// An empty harvest year disables both directions.
			if (!GuidHelper.IsNullOrEmpty(DefaultFilterModule.CurrentItem.HarvestYearId))
			{
				// Previous is allowed unless the lookup says the current year is the first; Next
				// is allowed unless it is the last.
				if (navigateMode == NavigationMode.Previous)
					navigationState = !InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsFirstHarvestYear(DefaultFilterModule.CurrentItem.HarvestYearId, true);
				else
					navigationState = !InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsLastHarvestYear(DefaultFilterModule.CurrentItem.HarvestYearId, true);
			}
			e.CanExecute = navigationState;
		}

		private void NavigationExecute(NavigationMode navigateMode)
		{
			// There is no boundary check here; the matching CanExecute handler is what blocks
			// moves past the first or last year.
			Guid harvestYearId = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(DefaultFilterModule.CurrentItem.HarvestYearId, navigateMode, true);
			SetCurrentHarvestYearId(harvestYearId);
		}

		protected void PreviousHarvestYearCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			NavigationCanExecute(e, NavigationMode.Previous);
		}

		protected void PreviousHarvestYearCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NavigationExecute(NavigationMode.Previous);
		}

		protected void NextHarvestYearCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			NavigationCanExecute(e, NavigationMode.Next);
		}

		protected void NextHarvestYearCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			NavigationExecute(NavigationMode.Next);
		}

		#endregion
	}
}
