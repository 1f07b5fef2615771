/*
 * Holds the printing state for a harvest selection document and turns it into print task
 * parameters. When the dialog prepares parameters, HarvestSelectionPrintingFormPrepareParamChanged
 * copies specific options and selects the document. It then loads the selection either from the
 * default filter settings or from the passed ids, farms and harvest year.
 * InitializePrintingTaskPVParameters later reads that selection back into the task parameters, so
 * the selection module must have been filled first. Previous and next command handlers move the
 * default filter's harvest year through a lookup provider, and print commands are enabled only
 * while at least one harvest is selected.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Contracts;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Printing.HarvestSelection
{
	public class HarvestSelectionPrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
	{
		#region Properties

		public SelectedHarvestModule SelectedHarvestPrintingModule { get; set; }

		/// <summary>
		/// Copied from the detail parameters in InitSpecificParameters and passed unchanged into
		/// the task parameters, as is HarvestPrinting.
		/// </summary>
		public bool ChangeFilterPreviewExecuting { get; set; }

		public HarvestPrintings HarvestPrinting { get; set; }

		/// <summary>
		/// Must be assigned before the harvest year navigation handlers run, since they read its
		/// CurrentItem directly.
		/// </summary>
		public InputDefaultFilterSettingsModule DefaultFilterModule { get; set; }

		#endregion Properties

		#region Constructor

		public HarvestSelectionPrintingModule()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="selectedHarvestPrintingModule">The selected harvest printing module.</param>
		public HarvestSelectionPrintingModule(SelectedHarvestModule selectedHarvestPrintingModule)
		{
			this.SelectedHarvestPrintingModule = selectedHarvestPrintingModule;
		}

		#endregion Constructor

		#region functions

		/// <summary>
		/// Permet d'activer les commandes d'impression
		/// </summary>
		/// <returns>Si les commandes d'impression sont activées</returns>
		protected override bool PrintingCommandsCanExecute()
		{
			// Null module, null ids or an empty list return false without consulting the base
			// rule; for example, zero selected ids disables printing whatever the base would say.
			bool canExecute = false;
			if(this.SelectedHarvestPrintingModule != null
				&& this.SelectedHarvestPrintingModule.SelectedIds != null
				&& this.SelectedHarvestPrintingModule.SelectedIds.Count > 0)
			{
				canExecute = base.PrintingCommandsCanExecute();
			}

			return canExecute;
		}

		/// <summary>
		/// Permet d'initialiser les données à afficher sur la modale de rapport
		/// </summary>
		/// <param name="sender">expediteur</param>
		/// <param name="e">Parametres</param>
		public void HarvestSelectionPrintingFormPrepareParamChanged(object sender, ParamChangeEventArgs e)
		{
			// A null Param or one of any other type is ignored and nothing is loaded.
			if(e.Param != null && e.Param is DocumentPrintingParameters)
			{
				DocumentPrintingParameters param = (DocumentPrintingParameters)e.Param;

				//Initialisation des paramètres spécifiques
				this.InitSpecificParameters(param);

				#region Initialise pour le document selectionné

				this.InitializeLookupDocumentPrinting(param.DocumentCode);

				SelectedHarvestPrintingModule.DocumentParameters = SelectedHarvestPrintingModule.InitializeDocumentParametersBase(param);

				// A plot input with no ids means the selection comes from the default filter
				// settings. In that case the explicit ids, farms and harvest year below are left
				// untouched.
				var isInputList = param.InputKind == InputKinds.Plot && param.SelectedIds.IsNullOrEmpty();
				if(isInputList)
				{
					SelectedHarvestPrintingModule.LoadDataDefaultFilterSettings();
					return;
				}

				#endregion Initialise pour le document selectionné

				SelectedHarvestPrintingModule.SelectedIds = param.SelectedIds;
				// Farms and harvest year come from the document parameters built a few lines
				// above, so this must follow the InitializeDocumentParametersBase call.
				SelectedHarvestPrintingModule.FarmIds = SelectedHarvestPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds;
				SelectedHarvestPrintingModule.HarvestYearId = SelectedHarvestPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;

				SelectedHarvestPrintingModule.LoadData();
			}
		}

		public PrintingTaskPVParameters Param
		{
			get;
			private set;
		}

		/// <summary>
		/// Initialise les paramètres de l'impression.
		/// </summary>
		/// <returns>Paramètres de l'impression.</returns>
		protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
		{
			// Kept in Param so the last built parameters stay readable after this call.
			PrintingTaskPVParameters param = base.InitializePrintingTaskPVParameters();
			Param = param;
			List<Guid> selectedIds = SelectedHarvestPrintingModule.SelectedIds;
			param.DocumentParameters = SelectedHarvestPrintingModule.DocumentParameters;
			// DocumentParameters is the selection module's own object, so these writes also change
			// its filter settings.
			param.DocumentParameters.DefaultFilterSettings.FarmIds = SelectedHarvestPrintingModule.FarmIds;
			param.DocumentParameters.DefaultFilterSettings.HarvestYearId = SelectedHarvestPrintingModule.HarvestYearId;

			// Passes the selected harvest ids and the current sort columns under the Harvest
			// concept.
			var selectedConceptParameters = new SelectedConceptParameters()
			{
				ReportConceptKind = ReportConceptKinds.Harvest,
				SelectedIds = selectedIds
			};
			selectedConceptParameters.SortedColumns = SelectedHarvestPrintingModule.SortColumns;

			param.DocumentParameters.DataContext = null;
			// The dictionary is replaced rather than merged, so the Harvest entry is the only
			// concept sent.
			param.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
			param.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.Harvest, selectedConceptParameters);
			// The same DocumentId serves as the task id and as the single entry in DocumentIds.
			param.TaskPVId = this.DocumentId;
			param.DocumentParameters.DocumentIds = new List<Guid>() { this.DocumentId };

			param.ChangeFilterPreviewExecuting = this.ChangeFilterPreviewExecuting;
			param.HarvestPrinting = this.HarvestPrinting;

			return param;
		}

		/// <summary>
		/// Initialise les paramètres spécifiques de l'impression
		/// </summary>
		/// <param name="documentPrintingParameters">Paramètres de l'impression</param>
		protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
		{
			//Initialise les paramètres spécifiques
			if(documentPrintingParameters.DetailPrintingParameters != null)
			{
				// Only applied when detail parameters exist, and the cast assumes they are
				// HarvestSelectionPrintingParameters.
				this.ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
				this.HarvestPrinting = ((HarvestSelectionPrintingParameters)documentPrintingParameters.DetailPrintingParameters).HarvestPrinting;
			}
		}

		/// <summary>
		/// Action lorsque le DefaultFilterSettings a été modifié
		/// </summary>
		public void DefaultFilterChanging(Common.Settings.DefaultFilterSettings defaultFilterSettings)
		{
			// Reloads the selected harvests against the given settings instead of the stored
			// document parameters.
			this.SelectedHarvestPrintingModule.LoadData(defaultFilterSettings);
		}

		/// <summary>
		/// Change le harvest Year en conservant les autres
		/// </summary>
		private void SetCurrentHarvestYearId(Guid harvestYearId)
		{
			// BeginEdit is called only when the year actually changes, so picking the current year
			// leaves the item unedited.
			if(DefaultFilterModule.CurrentItem.HarvestYearId != harvestYearId)
			{
				DefaultFilterModule.CurrentItem.BeginEdit();
				DefaultFilterModule.CurrentItem.HarvestYearId = harvestYearId;
			}
		}

		private void NavigationCanExecute(CanExecuteRoutedEventArgs e, NavigationMode navigateMode)
		{
			var canExecute = false;
			// An empty harvest year disables both previous and next.
			if(!GuidHelper.IsNullOrEmpty(DefaultFilterModule.CurrentItem.HarvestYearId))
			{
				if(navigateMode == NavigationMode.Previous)
				{
					// Previous is blocked on the first harvest year. Any other mode is treated as
					// next and blocked on the last harvest year.
					canExecute = !this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsFirstHarvestYear(this.DefaultFilterModule.CurrentItem.HarvestYearId, true);
				}
				else
				{
					canExecute = !this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsLastHarvestYear(this.DefaultFilterModule.CurrentItem.HarvestYearId, true);
				}
			}
			e.CanExecute = canExecute;
		}

		private void NavigationExecute(NavigationMode navigateMode)
		{
			// Asks the lookup for the year next to the current one in navigateMode's direction and
			// applies it through SetCurrentHarvestYearId.
			var currentHarvestYearId = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(this.DefaultFilterModule.CurrentItem.HarvestYearId, navigateMode, true);
			SetCurrentHarvestYearId(currentHarvestYearId);
		}

		/// <summary>
		/// These four handlers only map the previous and next commands onto the two shared
		/// navigation helpers.
		/// </summary>
		protected void PreviousHarvestYearCommandCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			this.NavigationCanExecute(e, NavigationMode.Previous);
		}

		protected void PreviousHarvestYearCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.NavigationExecute(NavigationMode.Previous);
		}

		protected void NextHarvestYearCommandCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			this.NavigationCanExecute(e, NavigationMode.Next);
		}

		protected void NextHarvestYearCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.NavigationExecute(NavigationMode.Next);
		}
		#endregion functions
	}
}
