/*
 * Prepares the print task for a document printed over a selection of farms. When the form raises
 * its parameter-change event, FarmSelectionPrintingForm_PrepareParamChanged reads the detail
 * parameters and works out which farms are selected. It also works out the farm list and harvest
 * year that bound that selection, taking them from the default filter module when it has a current
 * entity and otherwise from the document's default filter settings, and then loads the
 * selected-farm module. InitializePrintingTaskPVParameters later copies that module's state into
 * the task parameters, so it depends on the event having run first. Print commands stay disabled
 * while no farm is selected, and the previous/next harvest-year handlers move the default filter's
 * current item through the harvest-year lookup provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using System.Windows.Input;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Printing
{
    public class FarmSelectionPrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
    {
        /// <summary>
        /// Holds the selection, the bounding farm list and harvest year, the sort columns and the
        /// document parameters that the event handler fills and the task build reads back.
        /// </summary>
        private SelectedFarmModule _selectedFarmPrintingModule;
        /// <summary>
        /// Copied from the detail parameters by InitSpecificParameters and passed unchanged into
        /// the task parameters.
        /// </summary>
        private bool _changeFilterPreviewExecuting = false;
        private PV.Common.Printing.FarmPrintings _farmPrinting;

        #region Public properties

        /// <summary>
        /// Propriété SelectedFarmPrintingModule
        /// </summary>
        /// <value>The selected farm printing module.</value>
        public SelectedFarmModule SelectedFarmPrintingModule
        {
            get { return this._selectedFarmPrintingModule; }
            set { this._selectedFarmPrintingModule = value; }
        }

        public bool ChangeFilterPreviewExecuting
        {
            get
            {
                return _changeFilterPreviewExecuting;
            }
            set
            {
                this._changeFilterPreviewExecuting = value;
            }
        }

        public Lanlavik.PV.Common.Printing.FarmPrintings FarmPrinting
        {
            get { return this._farmPrinting; }
            set { this._farmPrinting = value; }
        }
        #endregion

        #region Constructeurs
        public FarmSelectionPrintingModule()
            : base()
        {
        }

        public FarmSelectionPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
            : base()
        {
            this._selectedFarmPrintingModule = selectedFarmPrintingModule;
        }

        #endregion

        /// <summary>
        /// Enabled only when the module exists and has at least one selected id; the base rule is
        /// consulted only in that case, so an empty or null selection disables printing whatever
        /// the base would say.
        /// </summary>
        protected override bool PrintingCommandsCanExecute()
        {
            bool canExecute = false;
            if (this._selectedFarmPrintingModule != null
                && this._selectedFarmPrintingModule.SelectedIds != null && this._selectedFarmPrintingModule.SelectedIds.Count > 0)
            {
                canExecute = base.PrintingCommandsCanExecute();
            }
            return canExecute;
        }

        public void FarmSelectionPrintingForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // Initialisation des paramètres spécifiques
            if (e.Param != null && e.Param is DocumentPrintingParameters)
            {
                DocumentPrintingParameters documentPrintingParameters = (DocumentPrintingParameters)e.Param;

                // Runs first so that ChangeFilterPreviewExecuting and FarmPrinting are already
                // set; the module's DocumentParameters built two steps later supply the
                // DefaultFilterSettings that the fallbacks below read.
                this.InitSpecificParameters(documentPrintingParameters);
                this.InitializeLookupDocumentPrinting(documentPrintingParameters.DocumentCode);

                this.SelectedFarmPrintingModule.DocumentParameters = this.SelectedFarmPrintingModule.InitializeDocumentParametersBase(documentPrintingParameters);

                // With no input kind, the selection comes from the default filter (the current
                // entity's farms, or else the document's default filter farms) rather than from
                // the ids carried by the document parameters.
                if (documentPrintingParameters.InputKind == InputKinds.None)
                {
                    if (this.DefaultFilterModule != null && this.DefaultFilterModule.CurrentEntity != null)
                    {
                        this.SelectedFarmPrintingModule.SelectedIds = this.DefaultFilterModule.CurrentEntity.FarmIds;
                    }
                    else
                    {
                        this.SelectedFarmPrintingModule.SelectedIds = this.SelectedFarmPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds;
                    }
                }
                else
                {
                    // Récupérer la liste des exploitations sélectionnées à partir des paramètres du document
                    this.SelectedFarmPrintingModule.SelectedIds = documentPrintingParameters.SelectedIds;
                }

                // La liste des exploitations sélectionnées ci-dessus peut naturellement ne pas être complète, en particulier dans le cas où la liste des exploitations
                // sélectionnées n'a pas été filtrée sur la campagne du filtre par défaut (surtout dans le cas où la saisie est basée sur un filtre par défaut)
                // Récupérer la liste des exploitations à partir des paramètres du filtre par défaut tenant compte d'une éventuelle saisie préalable
                
                if (this.DefaultFilterModule != null && this.DefaultFilterModule.CurrentEntity != null)
                {
                    // FarmIds and HarvestYearId bound the list that LoadData fills and are set
                    // separately from SelectedIds, which may hold only part of that list.
                    this.SelectedFarmPrintingModule.FarmIds = this.DefaultFilterModule.CurrentEntity.FarmIds;
                    this.SelectedFarmPrintingModule.HarvestYearId = this.DefaultFilterModule.CurrentEntity.HarvestYearId;
                }
                else
                {
                    this.SelectedFarmPrintingModule.FarmIds = this.SelectedFarmPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds;
                    this.SelectedFarmPrintingModule.HarvestYearId = this.SelectedFarmPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;
                }

                // Charger les données de la liste des exploitations
                this.SelectedFarmPrintingModule.LoadData();

                // Only LagoonsDischargeList rebuilds the sort columns, from the format state of
                // its detail parameters cast to EffluentStockPrintingParameters; other kinds keep
                // whatever SortColumns the module already has.
                if (this.DocumentKind == PV.Common.Printing.DocumentKinds.LagoonsDischargeList && documentPrintingParameters.DetailPrintingParameters != null)
                {
                    Lanlavik.Data.FormatState.MainFormatState mainFormatState = (documentPrintingParameters.DetailPrintingParameters as PV.Common.Printing.EffluentStock.EffluentStockPrintingParameters).MainFormatState;
                    this.SelectedFarmPrintingModule.SortColumns = this.InitSortedColumns(mainFormatState);
                }
            }
        }

        /// <summary>
        /// Collects every column with a sort direction from grid and combo-box format states and
        /// orders them by SortOrder. Example: A (order 2, ascending), B (order 1, descending) and C
        /// (no direction) give [B descending, A ascending]. Returns null when the format state is
        /// null or no column is sorted.
        /// </summary>
        public List<SortedColumn> InitSortedColumns(Lanlavik.Data.FormatState.MainFormatState mainFormatState)
        {
            List<SortedColumn> sortedColumns = null;
            if (mainFormatState == null)
                return sortedColumns;

            // Format states of any other type are skipped and contribute no columns.
            for (int i = 0; i < mainFormatState.FormatStates.Count; i++)
            {
                if (mainFormatState.FormatStates[i] is Lanlavik.Data.FormatState.DisplayDataItemsControlFormatState ||
                    mainFormatState.FormatStates[i] is Lanlavik.Data.FormatState.UIComboBoxControlFormatState)
                {
                    IList<Lanlavik.Data.FormatState.ExtendedDataGridColumnFormatState> eds;
                    if (mainFormatState.FormatStates[i] is Lanlavik.Data.FormatState.DisplayDataItemsControlFormatState)
                    {
                        eds = (mainFormatState.FormatStates[i] as Lanlavik.Data.FormatState.DisplayDataItemsControlFormatState).ColumnFormatStates;
                    }
                    else
                    {
                        eds = (mainFormatState.FormatStates[i] as Lanlavik.Data.FormatState.UIComboBoxControlFormatState).ColumnFormatStates;
                    }
                    for (int j = 0; j < eds.Count; j++)
                    {
                        if (eds[j].SortDirection != null)
                        {
                            if (sortedColumns == null)
                                sortedColumns = new List<SortedColumn>();

                            SortedColumn sortedColumn = new SortedColumn();
                            sortedColumn.Name = eds[j].Name;
                            sortedColumn.SortOrder = eds[j].SortOrder;
                            // Any non-null direction other than Ascending is mapped to Descending.
                            if (eds[j].SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                            {
                                sortedColumn.Direction = SortDirection.Ascending;
                            }
                            else
                            {
                                sortedColumn.Direction = SortDirection.Descending;
                            }
                            sortedColumns.Add(sortedColumn);
                        }
                    }
                }
            }
            // Null rather than an empty list signals "no sort"; for LagoonsDischargeList the task
            // build treats a null SortColumns as the cue to fetch the stored sort format instead.
            if (sortedColumns == null)
                return sortedColumns;

            List<SortedColumn> sortedItems = new List<SortedColumn>();
            // OrderBy is a stable sort, so columns with the same SortOrder keep the order in which
            // they were met across the format states.
            sortedItems = sortedColumns.OrderBy(item => item.SortOrder).ToList();
            return sortedItems;
        }

        /// <summary>
        /// Initiailisation << SelectedFarmPrintingModule.DocumentParameters>>
        /// </summary>
        protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            // The base builds the task; its document parameters are then replaced by the module's,
            // and their default filter farms and harvest year are overwritten with the bounds set
            // during the event handler.
            PrintingTaskPVParameters printingTaskPVParameters = base.InitializePrintingTaskPVParameters();

            BusinessResult businessResult;
            List<Guid> selectedIds = this.SelectedFarmPrintingModule.SelectedIds;
            printingTaskPVParameters.DocumentParameters = this.SelectedFarmPrintingModule.DocumentParameters;
            printingTaskPVParameters.DocumentParameters.DefaultFilterSettings.FarmIds = this.SelectedFarmPrintingModule.FarmIds;
            printingTaskPVParameters.DocumentParameters.DefaultFilterSettings.HarvestYearId = this.SelectedFarmPrintingModule.HarvestYearId;

            // Liste des exploitations sélectionnées dans la sélection
            SelectedConceptParameters selectedFarmConcept = new SelectedConceptParameters();
            selectedFarmConcept.ReportConceptKind = ReportConceptKinds.Farm;
            selectedFarmConcept.SelectedIds = selectedIds;
            // For LagoonsDischargeList the Farm concept carries no sort; its sorting travels on
            // the DefaultFarm concept built below.
            if (this.SelectedFarmPrintingModule.DocumentKind == PV.Common.Printing.DocumentKinds.LagoonsDischargeList)
            {
                selectedFarmConcept.SortedColumns = null;
            }
            else
            {
                selectedFarmConcept.SortedColumns = this.SelectedFarmPrintingModule.SortColumns;
            }
            printingTaskPVParameters.DocumentParameters.DataContext = null;
            // A new dictionary is created on every build, because Dictionary.Add would throw if
            // the Farm or DefaultFarm key were already present.
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds,SelectedConceptParameters>();
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.Farm, selectedFarmConcept);

            // L'exploitation par défaut (concerne le cas où il n'y a aucune exploitation dans la sélection)
            // Pour l'instant son mode de calcul est si l'exploitation par défaut n'appartient pas à la sélection alors on la force à NULL
            List<SortedColumn> sortedColumns1 = null;
            // When a LagoonsDischargeList has no sort columns, they are read from the format
            // service under "xEffluentStockFormat" for the current setting mode; otherwise the
            // module's sort columns are reused.
            if (this.SelectedFarmPrintingModule != null && this.SelectedFarmPrintingModule.DocumentKind == PV.Common.Printing.DocumentKinds.LagoonsDischargeList
                && this.SelectedFarmPrintingModule.SortColumns == null)
            {
                sortedColumns1 = Lanlavik.ServiceModel.ServiceProviderHelper<IFormatService>.Instance.GetSortLookupFormat(PVContextManager.CurrentSettingMode,
                    "xEffluentStockFormat", out businessResult);
            }
            else
            {
                sortedColumns1 = this.SelectedFarmPrintingModule.SortColumns;
            }

            // The DefaultFarm concept carries no ids, only the sort columns chosen above.
            SelectedConceptParameters defaultFarmConcept1 = new SelectedConceptParameters();
            defaultFarmConcept1.ReportConceptKind = ReportConceptKinds.DefaultFarm;
            defaultFarmConcept1.SelectedIds = null;
            defaultFarmConcept1.SortedColumns = sortedColumns1;
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.DefaultFarm, defaultFarmConcept1);
            // The document id serves both as the task id and as the single entry of DocumentIds.
            printingTaskPVParameters.TaskPVId = this.DocumentId;
            printingTaskPVParameters.DocumentParameters.DocumentIds = new List<Guid>() { this.DocumentId };
            printingTaskPVParameters.ChangeFilterPreviewExecuting = ChangeFilterPreviewExecuting;
            printingTaskPVParameters.FarmPrinting = FarmPrinting;

            return printingTaskPVParameters;
        }

        /// <summary>
        /// Does nothing when there are no detail parameters; otherwise it reads the preview flag
        /// and then casts them to FarmSelectionPrintingParameters to get FarmPrinting.
        /// </summary>
        protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters )
        {
            if (documentPrintingParameters.DetailPrintingParameters != null)
            {
                this.ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
                FarmSelectionPrintingParameters parameters = (FarmSelectionPrintingParameters)documentPrintingParameters.DetailPrintingParameters;
                this.FarmPrinting = parameters.FarmPrinting;
            }
        }

        /// <summary>
        /// May be null or have no current entity; the event handler then falls back to the
        /// document's default filter settings.
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterModule { get; set; }

        /// <summary>
        /// Reloads the farm list with the proposed settings rather than with the module's stored
        /// FarmIds and HarvestYearId.
        /// </summary>
        public void DefaultFilterChanging(DefaultFilterSettings proposedDefaultFilterSettings)
        {
            this.SelectedFarmPrintingModule.LoadData(proposedDefaultFilterSettings);
        }

        /// <summary>
        /// If the id is unchanged the item is left alone; otherwise edit mode is opened on the
        /// current item before the new harvest year is written.
        /// </summary>
        private void SetCurrentHarvestYearId(Guid harvestYearId)
        {
            if (this.DefaultFilterModule.CurrentItem.HarvestYearId != harvestYearId)
            {
                this.DefaultFilterModule.CurrentItem.BeginEdit();
                this.DefaultFilterModule.CurrentItem.HarvestYearId = harvestYearId;
            }
        }

        /// <summary>
        /// Disabled while the current harvest year is empty; Previous is disabled on the first
        /// harvest year and Next on the last, as reported by the harvest-year lookup provider.
        /// </summary>
        private void NavigationCanExecute(CanExecuteRoutedEventArgs e, NavigationMode navigateMode)
        {
            bool canExecute = false;
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(this.DefaultFilterModule.CurrentItem.HarvestYearId))
            {
                if (navigateMode == NavigationMode.Previous)
                {
                    canExecute = !base.InstanceFor<Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider>(Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription).IsFirstHarvestYear(this.DefaultFilterModule.CurrentItem.HarvestYearId, true);
                }
                else
                {
                    canExecute = !base.InstanceFor<Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider>(Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription).IsLastHarvestYear(this.DefaultFilterModule.CurrentItem.HarvestYearId, true);
                }
            }
            e.CanExecute = canExecute;

        }

        /// <summary>
        /// Asks the provider for the harvest year next to the current one in the given direction
        /// and applies it through SetCurrentHarvestYearId, which skips the edit when the id is
        /// unchanged.
        /// </summary>
        private void NavigationExecute(NavigationMode navigateMode)
        {
            Guid harvestYearId = base.InstanceFor<Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider>(Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(this.DefaultFilterModule.CurrentItem.HarvestYearId, navigateMode, true);
            this.SetCurrentHarvestYearId(harvestYearId);
        }

        /// <summary>
        /// These four command handlers only choose the direction and pass it to the shared
        /// navigation helpers.
        /// </summary>
        protected void PreviousHarvestYearCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            this.NavigationCanExecute(e, NavigationMode.Previous);
        }

        protected void PreviousHarvestYearCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.NavigationExecute(NavigationMode.Previous);
        }

        protected void NextHarvestYearCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            this.NavigationCanExecute(e, NavigationMode.Next);
        }

        protected void NextHarvestYearCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.NavigationExecute(NavigationMode.Next);
        }
    }
}
