/*
 * Prints a selection of actions. It takes document printing parameters, passes the selection work
 * to a SelectedActionPrintingModule, and turns the chosen action ids into the parameters of a
 * printing task. The PrepareParamChanged handler has to run first. It fills ActionPrinting and
 * ChangeFilterPreviewExecuting and loads the selected module's document parameters, and
 * InitializePrintingTaskPVParameters reads all of these later. The selected module is state shared
 * by the command check, that handler and the task builder. Harvest year navigation moves the
 * DefaultFilterModule's current item to the previous or next year, and a default filter change
 * reloads the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine;
using Lanlavik.PV.Common;
using System.Drawing.Printing;
using Lanlavik.PV.Core.Action.SelectedAction;
using System.Windows.Input;
using Lanlavik.Windows;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Printing.ActionSelection
{
    public class ActionSelectionPrintingModule : Lanlavik.PV.Core.Printing.DocumentPrintingModuleBase<Lanlavik.PV.Engine.Printing.DocumentParametersBase>
    {
        #region Constructor(s)

        /// <summary>
        /// This constructor leaves the selected action module null, so it has to be set through the
        /// SelectedActionPrintingModule property before the handler or the task builder runs. Until
        /// then the printing commands stay disabled.
        /// </summary>
        public ActionSelectionPrintingModule()
            : base()
        {
        }

        /// <summary>
        /// Keeps the module that owns the action selection, its filter, sort and document
        /// parameters. The printing methods of this class read it.
        /// </summary>
        public ActionSelectionPrintingModule(SelectedActionPrintingModule selectedActionPrintingModule)
        {
            _selectedActionPrintingModule = selectedActionPrintingModule;
        }

        #endregion

        #region Public properties

        public SelectedActionPrintingModule SelectedActionPrintingModule
        {
            get
            {
                return _selectedActionPrintingModule;
            }
            set
            {
                _selectedActionPrintingModule = value;
            }
        }

        public ActionPrintings ActionPrinting
        {
            get
            {
                return _actionPrinting;
            }
            set
            {
                _actionPrinting = value;
            }
        }

        public bool ChangeFilterPreviewExecuting
        {
            get
            {
                return _changeFilterPreviewExecuting;
            }
            set
            {
                _changeFilterPreviewExecuting = value;
            }
        }

        #endregion

        #region Private fields

        private SelectedActionPrintingModule _selectedActionPrintingModule;
        /// <summary>
        /// Both fields are filled by InitSpecificParameters and copied into each printing task.
        /// </summary>
        private ActionPrintings _actionPrinting;
        private bool _changeFilterPreviewExecuting;

        #endregion

        #region Protected methods

        /// <summary>
        /// Printing is enabled only when a selected module exists, it shows something, and at least
        /// one id is selected. Only then does the base class get a say.
        /// </summary>
        protected override bool PrintingCommandsCanExecute()
        {
            bool commandsCanExecute = false;
            // The selected module counts as showing something when its selection override is
            // visible, or when it is collapsed but still lists current items.
            if (_selectedActionPrintingModule != null
                && ((_selectedActionPrintingModule.SelectedEntitiesOverrideVisibility != System.Windows.Visibility.Collapsed)
                    || this._selectedActionPrintingModule.CurrentItems.Count > 0))
            {
                // A null or empty id list disables printing even if items are listed.
                if (_selectedActionPrintingModule.SelectedIds != null
                && _selectedActionPrintingModule.SelectedIds.Count > 0)
                {
                    commandsCanExecute = base.PrintingCommandsCanExecute();
                }
            }
            return commandsCanExecute;
        }

        #endregion

        #region Event methods

        /// <summary>
        /// Runs when form parameters arrive. The parameters must be DocumentPrintingParameters,
        /// otherwise nothing is set up.
        /// </summary>
        public void ActionSelectionPrintingForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            if (e.Param is DocumentPrintingParameters)
            {
                DocumentPrintingParameters documentPrintingParameters = (DocumentPrintingParameters)e.Param;
                // This comes first so that ActionPrinting and ChangeFilterPreviewExecuting are set
                // before any task parameters are built.
                this.InitSpecificParameters(documentPrintingParameters);
                this.InitializeLookupDocumentPrinting(documentPrintingParameters.DocumentCode);

                // The default filter settings read below come from these document parameters, so
                // they must be initialized before the else branch uses them.
                this.SelectedActionPrintingModule.DocumentParameters = this.SelectedActionPrintingModule.InitializeDocumentParametersBase(documentPrintingParameters);


                if (documentPrintingParameters.InputKind == InputKinds.None
                    && (documentPrintingParameters.SelectedIds == null
                        || documentPrintingParameters.SelectedIds.Count == 0)) // If inputkind is none and the selectedId list is empty, get the selection from the user
                {
                    this.SelectedActionPrintingModule.LoadDataDefaultFilterSettings();
                }
                else
                {
                    // Ids given by the caller are used as they stand. The farm and harvest year
                    // filters come from the document's default filter settings, and they must be
                    // set before LoadData runs.
                    this.SelectedActionPrintingModule.SelectedIds = documentPrintingParameters.SelectedIds;
                    this.SelectedActionPrintingModule.FarmIds = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds;
                    this.SelectedActionPrintingModule.HarvestYearId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;
                    this.SelectedActionPrintingModule.LoadData();

                }
            }
        }

        #endregion

        /// <summary>
        /// Builds the task parameters on top of the base ones. It fills the document parameters
        /// with the action ids to print, the sort order and the settings kept by
        /// InitSpecificParameters.
        /// </summary>
        protected override Lanlavik.PV.Engine.Printing.PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            Lanlavik.PV.Engine.Printing.PrintingTaskPVParameters printingTaskPVParameters = base.InitializePrintingTaskPVParameters();

            List<Guid> inputIds;

            // When the selection panel is collapsed and the listed items differ in number from the
            // selected ids, the listed items win. For example, 3 listed items and 5 selected ids
            // print the 3 listed actions.
            if (this.SelectedActionPrintingModule.SelectedEntitiesOverrideVisibility == System.Windows.Visibility.Collapsed
                && this._selectedActionPrintingModule.CurrentItems.Count != this.SelectedActionPrintingModule.SelectedIds.Count)
            {
                inputIds = new List<Guid>();
                foreach (LookupActionView la in this._selectedActionPrintingModule.CurrentItems)
                {
                    // Each view's key is cast to LookupAction to read its ActionId. A key of
                    // another type would throw here.
                    inputIds.Add(((LookupAction)la.KeyOfEntity).ActionId);
                }

            }
            else
            {
                inputIds = this.SelectedActionPrintingModule.SelectedIds;

            }

            SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters()
            {
                ReportConceptKind = ReportConceptKinds.SelectedAction,
                SelectedIds = inputIds,
                SortedColumns = SelectedActionPrintingModule.SortColumns
            };

            printingTaskPVParameters.DocumentParameters = this.SelectedActionPrintingModule.DocumentParameters;
            // A new dictionary replaces any earlier one, so the task carries only the
            // SelectedAction entry.
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.SelectedAction, selectedConceptParameters);
            // The document list holds just this module's document, and the same id serves as the
            // task id below.
            printingTaskPVParameters.DocumentParameters.DocumentIds = new List<Guid> { this.DocumentId };
            printingTaskPVParameters.DocumentParameters.DataContext = null;
            printingTaskPVParameters.TaskPVId = DocumentId;
            printingTaskPVParameters.ActionPrinting = this.ActionPrinting;
            printingTaskPVParameters.ChangeFilterPreviewExecuting = this._changeFilterPreviewExecuting;

            return printingTaskPVParameters;
        }


        /// <summary>
        /// This method initializes specific parameters relative to action printing
        /// </summary>
        /// <param name="documentPrintingParameters"></param>
        protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            // The detail parameters must be ActionSelectionPrintingParameters, otherwise the cast
            // throws.
            this.ActionPrinting = ((ActionSelectionPrintingParameters)documentPrintingParameters.DetailPrintingParameters).ActionPrinting;
            this.ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
        }

        #region Default Filter Changing
        /// <summary>
        /// Gets or sets the default filter module.
        /// </summary>
        /// <value>The default filter module.</value>
        public InputDefaultFilterSettingsModule DefaultFilterModule
        {
            get;
            set;
        }
        /// <summary>
        /// Defaults the filter changing.
        /// </summary>
        /// <param name="proposedDefaultFilterSettings">The proposed default filter settings.</param>
        public void DefaultFilterChanging(DefaultFilterSettings proposedDefaultFilterSettings)
        {
            // The proposed settings reload the selection right away, before the filter module has
            // applied them.
            this.SelectedActionPrintingModule.LoadDataDefaultFilterSettings(proposedDefaultFilterSettings);
        }


        #endregion

        #region Harvest Year Management

        /// <summary>
        /// Sets the current harvest year id.
        /// </summary>
        /// <param name="harvestYearId">The harvest year id.</param>
        private void SetCurrentHarvestYearId(Guid harvestYearId)
        {
            // The current item is edited only when the year actually changes, so choosing the same
            // year starts no edit.
            if (DefaultFilterModule.CurrentItem.HarvestYearId != harvestYearId)
            {
                DefaultFilterModule.CurrentItem.BeginEdit();
                DefaultFilterModule.CurrentItem.HarvestYearId = harvestYearId;
            }
        }

        /// <summary>
        /// Check if the user can navigate on harvest year
        /// </summary>
        /// <param name="e">CanExecuteRoutedEventArgs</param>
        /// <param name="navigateMode">NavigationMode</param>
        private void NavigationCanExecute(CanExecuteRoutedEventArgs e, NavigationMode navigateMode)
        {
            bool result = false;
            // With no harvest year set, both navigation commands are disabled.
            if (!DefaultFilterModule.CurrentItem.HarvestYearId.IsNullOrEmpty())
            {
                if (navigateMode == NavigationMode.Previous)
                {
                    // Previous is allowed unless the current year is the first one the data
                    // provider knows. Next is allowed unless it is the last.
                    result = !this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsFirstHarvestYear(DefaultFilterModule.CurrentItem.HarvestYearId, true);
                }
                else
                {
                    result = !this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsLastHarvestYear(DefaultFilterModule.CurrentItem.HarvestYearId, true);
                }
            }
            e.CanExecute = result;
        }

        /// <summary>
        /// Execute a Navigation on harvest year
        /// </summary>
        /// <param name="navigateMode">NavigationMode</param>
        private void NavigationExecute(NavigationMode navigateMode)
        {
            // The data provider works out the neighbouring year from the current one and the
            // direction, and that year becomes the filter's current year.
            Guid harvestYearId = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(DefaultFilterModule.CurrentItem.HarvestYearId, navigateMode, true);
            this.SetCurrentHarvestYearId(harvestYearId);
        }

        /// <summary>
        /// Check if the user can navigate
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">CanExecuteRoutedEventArgs</param>
        protected void PreviousHarvestYearCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The four command handlers only pass their direction, Previous or Next, to the shared
            // check and execute methods.
            NavigationCanExecute(e, NavigationMode.Previous);
        }

        /// <summary>
        /// Execute a Navigation
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        protected void PreviousHarvestYearCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationExecute(NavigationMode.Previous);
        }

        /// <summary>
        /// Check if the user can navigate
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">CanExecuteRoutedEventArgs</param>
        protected void NextHarvestYearCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            NavigationCanExecute(e, NavigationMode.Next);
        }

        /// <summary>
        /// Execute a Navigation
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        protected void NextHarvestYearCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationExecute(NavigationMode.Next);
        }        

        #endregion
    }
}
