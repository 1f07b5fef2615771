/*
 * Runs the crop action form: it builds an InputActionModule, hands it to the detail control, and
 * wires the grid, the timeline, the import commands and the module's events to handlers that
 * either update the module or react to it. LoadData copies the form's current filter into the
 * module's default filter and loads the actions at a chosen detail level. It then sends a timing
 * metric and, after layout, deselects every action but the current one. Switching between grid and
 * timeline mode is queued on the dispatcher, and that deferred work toggles the module's timeline
 * state and the form's open mode. Closing discards a pending edit before the module's closing
 * routine runs, and Closed starts the module's diagnosis send.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UITimeLine;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.UIEntityForm;
using Microsoft.Windows.Controls;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Gestion des actions culturales
    /// </summary>
    public partial class InputActionForm : UIEntityForm.UIEntityForm
    {
        #region Module

        /// <summary>
        /// Initialisation du module.
        /// </summary>
        private void InitializeModule()
        {
            // The module has to exist before the constructor touches Module, since the detail
            // control and the module event subscriptions all read it. OnInitialized is called on
            // the fresh instance before anything else uses it.
            Module = new InputActionModule();
            Module.OnInitialized();
        }

        /// <summary>
        /// Module associé à la forme.
        /// </summary>
        public new InputActionModule Module
        {
            // Casts the base InternalModule back to the concrete type. The cast yields null while
            // no module has been assigned, which is why CurrentItems_CollectionChanged checks for
            // null.
            get { return (InputActionModule)InternalModule; }
            set
            {
                // Both base-class slots get the same instance, so base code reading either
                // InternalPVModule or InternalModule works on this module.
                InternalPVModule = value;
                InternalModule = value;
            }
        }
        #endregion

        #region Constructeur

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InputActionForm"/>.
        /// </summary>
        public InputActionForm()
        {
            // InitializeComponent must run first, because the x-prefixed controls used below are
            // only created by it. InitializeModule must precede the lines that read Module.
            InitializeComponent();
            InitializeModule();
            Closing += InputActionForm_Closing;
            Closed += InputActionForm_Closed;
            xInputActionDetailControl.Module = Module;

            // Setting CommandTarget to this form makes the four import commands route to the form
            // rather than to whatever element has focus.
            xImportWizardAction.CommandTarget = this;
            xImportWizardActionGateKeeper.CommandTarget = this;
            xImportGeofoliaAction.CommandTarget = this;
            xImportWizardActionCSV.CommandTarget = this;

            // The timeline only reports events here, and the handlers copy what it reports into
            // the module: the start date of a new item and the central date.
            xTimeLineControl.AddingItemDoubleClick += TimeLineControl_AddingItemDoubleClick;
            xTimeLineControl.CentralDateChanged += TimeLineControl_TimeLineCentralDateChanged;
            DisplayDataModeChanging += InputActionForm_DisplayDataModeChanging;
            PrepareParamChanged += InputActionForm_PrepareParamChanged;
            Loaded += InputActionForm_Loaded;
            PreviewKeyDown += InputActionForm_PreviewKeyDown;
            PreviewMouseDown += InputActionForm_PreviewMouseDown;
            PreviewMouseUp += InputActionForm_PreviewMouseUp;
            // Module events flow back to the form: adding an action can expand the detail pane,
            // collection changes refresh the print command, and the module can ask the form to
            // show a confirmation.
            Module.AddAction += Module_AddAction;
            Module.CurrentItems.CollectionChanged += CurrentItems_CollectionChanged;
            Module.NeedRealizationDialogBox += Module_NeedRealizationDialogBox;
            Title = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.FormTitle");
            DisplayDataModeChanged += InputActionFormDisplayDataModeChanged;
            // Gives the diagnosis command the current display mode at startup.
            // InputActionFormDisplayDataModeChanged keeps it in step afterwards.
            xActionTrackerDiagnosis.CommandParameter = CurrentDisplayDataMode;
        }

        /// <summary>
        /// Handler déclenché à la fermeture de la forme.
        /// </summary>
        /// <param name="sender">L'origine de l'événement.</param>
        /// <param name="e">Les arguments de l'événement.</param>
        private void InputActionForm_Closed(object sender, EventArgs e)
        {
            // Runs once the window has actually closed, after InputActionForm_Closing has already
            // run the module's closing routine.
            Module.LaunchMileosDiagnosisAndSendDatas();
        }

        private void InputActionFormDisplayDataModeChanged(object sender, ValueChangedEventArgs e)
        {
            xActionTrackerDiagnosis.CommandParameter = e.NewValue;
        }

        /// <summary>
        /// Handler déclenché au moment de la fermeture de la forme actions.
        /// </summary>
        /// <param name="sender">L'origine de l'événement.</param>
        /// <param name="e">Les arguments de l'événement.</param>
        private void InputActionForm_Closing(object sender, CancelEventArgs e)
        {
            // The handler never sets e.Cancel, so closing always goes ahead. A row still in edit
            // is cancelled rather than committed before the module's own closing logic runs.
            if (InternalPVModule.EditState == EditState.Edit)
            {
                InternalPVModule.CancelEdit();
            }
            Module.InputActionFormClosing();
        }

        /// <summary>
        /// A chaque modification de la liste des éléments courants, on recalcule l'état
        /// disponible des boutons.
        /// </summary>
        /// <param name="sender">Objet ayant généré l'événement.</param>
        /// <param name="e">Informations sur l'événement <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/>.</param>
        private void CurrentItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Module can be null here, because the getter casts a base field that may not yet be
            // set. Refresh re-evaluates whether the print command is available for the new list.
            if (Module != null)
            {
                Module.ActionPrintingsCommand.Refresh();
            }
        }

        /// <summary>
        /// Gère un changement de filtre.
        /// </summary>
        /// <param name="sender">L'origine de l'événement.</param>
        /// <param name="e">Un objet <see cref="ParamChangeEventArgs"/> contenant les argument de l'événement.</param>
        private void InputActionForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // Only DefaultFilterSettings changes are handled. They are copied into the module's
            // default filter only while no actions are loaded. For example, if the list already
            // holds 12 actions, the new farm and harvest year settings are not applied here;
            // LoadData copies them from GetCurrentFilter on the next load.
            if (e.Param is DefaultFilterSettings)
            {
                // DM_Gestion des filtres de sélection.
                if (Module.CurrentItems == null || !Module.CurrentItems.Any())
                {
                    DefaultFilterSettings data = (DefaultFilterSettings)e.Param;
                    Module.DefaultFilterModule.CurrentEntity.FarmIds = data.FarmIds;
                    Module.DefaultFilterModule.CurrentEntity.HarvestYearId = data.HarvestYearId;
                    Module.DefaultFilterModule.CurrentEntity.FarmGroupIds = data.FarmGroupIds;
                }
            }
        }

        /// <summary>
        /// Gère un message box.
        /// </summary>
        /// <param name="sender">L'origine de l'événement.</param>
        /// <param name="e">Un objet <see cref="DialogBoxEventArgs"/> contenant les arguments de l'événement.</param>
        private void Module_NeedRealizationDialogBox(object sender, DialogBoxEventArgs e)
        {
            // The resource key and parameters come from the module, and the user's answer is
            // returned to it through e.Result, so the module waits on this synchronous dialog.
            e.Result = DialogBox.Confirm(ApplicationResources.Instance.GetString(e.Resource, e.Parameters));
        }

        /// <summary>
        /// Handler sur le mouse up sur le timeline
        /// </summary>
        private void InputActionForm_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Hooked at form level as a preview event, so a button release anywhere in the form
            // clears the timeline's pressed flag before the timeline is asked to refresh.
            xTimeLineControl.IsMouseDown = false;
            xTimeLineControl.OnRefreshNeeded();
        }

        /// <summary>
        /// Evénement de mouse down sur le timeline
        /// </summary>
        private void InputActionForm_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            xTimeLineControl.IsMouseDown = true;
        }

        /// <summary>
        /// Evénement de changement de date central dans le timeline
        /// </summary>
        private void TimeLineControl_TimeLineCentralDateChanged(object sender, UITimeLineControl.CentralDateChangedEventArgs e)
        {
            // A null central date is ignored, and the module keeps its previous value.
            if (e.CentralDate != null)
            {
                Module.TimeLineCentralDate = e.CentralDate.Value;
            }
        }

        /// <summary>
        /// Evénement lorsqu'on double click sur une item à ajouter dans le timeline
        /// </summary>
        private void TimeLineControl_AddingItemDoubleClick(object sender, UITimeLineControl.AddingItemDoubleClickEventArgs e)
        {
            // The clicked slot's date becomes the default start date for the action the module is
            // about to add. Clearing IsMouseDown keeps the timeline from treating the double click
            // as a press still in progress.
            Module.DefaultStartDate = e.ItemStartDate;
            xTimeLineControl.IsMouseDown = false;
        }

        /// <summary>
        /// Gère le changement de mode tableur <-> timeline.
        /// </summary>
        /// <param name="sender">L'origine de l'événement.</param>
        /// <param name="e">Un objet <see cref="ValueChangingCancelEventArgs"/> contenant les argument de l'événement.</param>
        private void InputActionForm_DisplayDataModeChanging(object sender, ValueChangingCancelEventArgs e)
        {
            // The work is queued at Loaded priority, so IsCurrentModeTimeLine and
            // CurrentDisplayDataMode are read after this changing event has returned rather than
            // during it.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() =>
                {
                    if (IsCurrentModeTimeLine)
                    {
                        // The IsActive check keeps the timeline state from being included twice.
                        // The matching check in the else branch keeps it from being excluded when
                        // it is not active.
                        if (!this.Module.States.IsActive(CommonStates.TimeLineModeState))
                        {
                            this.Module.States.Include(CommonStates.TimeLineModeState);
                        }
                        xTimeLineControl.Visibility = System.Windows.Visibility.Visible;
                        // The timeline is read-only. Switching back to the grid below restores
                        // Edit mode.
                        OpenMode = OpenModeState.Read;

                        xTimeLineControl.OnDisplayDataModeChanged(CurrentDisplayDataMode);
                        // Selected ids are captured before the user filters are cleared, and the
                        // items with those ids are selected again afterwards. For example, with
                        // actions 3 and 7 selected, clearing the filters and calling
                        // UpdateSelection leaves 3 and 7 selected, with nothing explicitly
                        // deselected.
                        var selectedItemIds = Module.CurrentItems.SelectedItems.Select(i => i.Id).ToList();
                        this.xInputActionMaster.ClearUserFilters();
                        Module.CurrentItems.UpdateSelection(Module.CurrentItems.Where(item => selectedItemIds.Contains(item.Id)).ToList(), Enumerable.Empty<ActionView>());
                    }
                    else
                    {
                        OpenMode = OpenModeState.Edit;
                        if (this.Module.States.IsActive(CommonStates.TimeLineModeState))
                        {
                            this.Module.States.Exclude(CommonStates.TimeLineModeState);
                        }
                    }
                    // Runs in both modes, so bindings on the module's description are notified
                    // after every switch.
                    Module.RaiseDescriptionProperty();
                }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Gère le fait de vouloir passer par force au DetailMode.
        /// </summary>
        /// <param name="sender">L'origine de l'événement.</param>
        /// <param name="e">Un objet <see cref="System.Windows.Input.KeyEventArgs"/> contenant les argument de l'événement.</param>
        private void InputActionForm_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Tab is handled. Every other key passes through untouched.
            if (e.Key != Key.Tab)
            {
                return;
            }
            InputActionForm actionForm = sender as InputActionForm;
            if (actionForm == null)
            {
                return;
            }

            // The last column a Tab can land on is the visible, editable column with the highest
            // DisplayIndex, so user column reordering is respected.
            var lastColumn = actionForm.xInputActionMaster.Columns
                    .Where(column => column.Visibility == Visibility.Visible && !column.IsReadOnly)
                    .OrderByDescending(column => column.DisplayIndex)
                    .First();

            // The key event may come from a control inside a cell, so the handler walks up the
            // visual tree to the enclosing DataGridCell. If there is none, the Tab is left alone.
            FrameworkElement elem = e.OriginalSource as FrameworkElement;
            if (elem == null)
            {
                return;
            }
            while (!(elem is DataGridCell) && elem != null)
            {
                elem = VisualTreeHelper.GetParent(elem) as FrameworkElement;
            }
            if (elem == null)
            {
                return;
            }
            DataGridCell cell = elem as DataGridCell;
            // A Tab on the last editable cell of a row that is still being added jumps to the
            // detail control's plot grid instead of wrapping to the next row. Marking the event
            // handled suppresses the grid's own Tab navigation.
            if (cell.Column.Equals(lastColumn) && Module.CurrentItems.CurrentItem.IsAdding)
            {
                (Detail as InputActionDetailControl).xActionPlotExtendedDataGrid.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Evènement de chargement de la forme.
        /// </summary>
        /// <param name="sender">Source de l'evènement.</param>
        /// <param name="e">Les parametres de l'evènement.</param>
        private void InputActionForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // AddSort runs on the first Loaded only. Unsubscribing here keeps a later Loaded, for
            // example after the form is re-attached, from adding the sort again.
            Module.AddSort();
            Loaded -= InputActionForm_Loaded;
        }

        /// <summary>
        /// Gère le fait d'ajouter une action : passage éventuellement en saisie détaillée.
        /// </summary>
        /// <param name="sender">L'origine de l'événement.</param>
        /// <param name="e">Un objet <see cref="AddActionEventArgs"/> contenant les argument de l'événement.</param>
        private void Module_AddAction(object sender, AddActionEventArgs e)
        {
            if (!this.Module.States.IsActive(CommonStates.TimeLineModeState))
            {
                // A new action opens the detail pane only in grid mode. In timeline mode the pane
                // stays as it is.
                IsSlaveExpanded = true;
            }
        }

        /// <summary>
        /// Retourne la page dédiée au filtre métier associé à la liste.
        /// </summary>
        /// <returns>Forme utilisée pour paramétrer le filtre métier. Utilisé lorsque le filtre métier doit être affiché dans l'éditeur de réglages.</returns>
        protected override BusinessFilterForm GetBusinessFilterForm()
        {
            return new ActionBusinessFilterForm(Module.BusinessFilterModule);
        }

        /// <summary>
        /// Récupère les données de la liste.
        /// </summary>
        /// <returns>True si l'accès aux données s'est correctement déroulé.</returns>
        protected override bool LoadData()
        {
            // The module's default filter is overwritten from the form's current filter before
            // every load, so both describe the same farms, farm groups and harvest year.
            Module.DefaultFilterModule.CurrentEntity.HarvestYearId = GetCurrentFilter().HarvestYearId;
            Module.DefaultFilterModule.CurrentEntity.FarmIds = GetCurrentFilter().FarmIds;
            Module.DefaultFilterModule.CurrentEntity.FarmGroupIds = GetCurrentFilter().FarmGroupIds;

            // Each load shows the detail control's first tab again.
            xInputActionDetailControl.xSupportExtendedTabControl.SelectedIndex = 0;
            System.Diagnostics.Stopwatch chrono = System.Diagnostics.Stopwatch.StartNew();
            // Every load asks for domain lookups, third lookups and characteristic valuations.
            // Diagnosis results are added only when InputActionModule.HasCuadernoRight is set.
            ActionInfoLevels actionInfoLevels = ActionInfoLevels.DomainLookup | ActionInfoLevels.ThirdLookup | ActionInfoLevels.CharacteristicValuation;
            if (InputActionModule.HasCuadernoRight)
            {
                actionInfoLevels |= ActionInfoLevels.DiagnosisResult;
            }
            // The stopwatch covers only building the info levels and this module load, not the tab
            // reset above or the header update below.
            var result = Module.LoadData(actionInfoLevels);
            chrono.Stop();
            Diagnostic(chrono);
            // The header is read after loading, since the module builds it from the loaded data's
            // unit.
            xColumnTotalWorkedSurface.Header = Module.TotalWorkedSurfaceWithUnitHeaderColumn;

            // Deselection is queued at Loaded priority so it runs after the grid has processed the
            // new items, leaving only the current action selected.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() =>
            {
                // Désélectionne toutes les actions sauf l'action courante.
                foreach (ActionView actionView in Module.CurrentItems)
                {
                    // ReferenceEquals compares identity, so a different view object that is equal
                    // to the current item is still deselected.
                    if (!ReferenceEquals(actionView, Module.CurrentItems.CurrentItem))
                    {
                        actionView.IsSelected = false;
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
            // Returns the module's result immediately. The deselection above has not run yet at
            // this point.
            return result;
        }

        /// <summary>
        /// Envoi les diagnostics du chargement des données.
        /// </summary>
        /// <param name="chrono">StopWatch</param>
        private void Diagnostic(System.Diagnostics.Stopwatch chrono)
        {
            TraceMetricParameters diagnostiqueParameters = new TraceMetricParameters();
            // The loaded action count and the active filter values are attached to the metric as
            // string properties. Numbers use the invariant culture.
            diagnostiqueParameters.SetProperty("Count", this.Module.CurrentItems.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
            DiagnosticsHelper.SetFilter(diagnostiqueParameters, this.Module.ActionFilter.DefaultFilterSettings);
            DiagnosticsHelper.SetProperty(diagnostiqueParameters, "Filter.CropIds", this.Module.ActionFilter.CropIds);
            DiagnosticsHelper.SetProperty(diagnostiqueParameters, "Filter.PlotIds", this.Module.ActionFilter.PlotIds);
            DiagnosticsHelper.SetProperty(diagnostiqueParameters, "Filter.HarvestIds", this.Module.ActionFilter.HarvestIds);
            DiagnosticsHelper.SetProperty(diagnostiqueParameters, "Filter.SupplyIds", this.Module.ActionFilter.SupplyIds);
            DiagnosticsHelper.SetProperty(diagnostiqueParameters, "Filter.OperationIds", this.Module.ActionFilter.OperationIds);
            // Only the properties that match the selected period kind are recorded, and only when
            // they have a value. Any other period kind adds no period property.
            switch (this.Module.ActionFilter.ActionFilterSettings.ActionPeriodKinds)
            {
                case ActionPeriodKinds.StartingFilterDate:
                    if (this.Module.ActionFilter.ActionFilterSettings.StartingFilterDate.HasValue)
                    {
                        // ToShortDateString follows the current culture, unlike the counts
                        // formatted with the invariant culture.
                        diagnostiqueParameters.SetProperty("Filter.StartingFilterDate", this.Module.ActionFilter.ActionFilterSettings.StartingFilterDate.Value.ToShortDateString());
                    }
                    if (this.Module.ActionFilter.ActionFilterSettings.EndingFilterDate.HasValue)
                    {
                        diagnostiqueParameters.SetProperty("Filter.EndingFilterDate", this.Module.ActionFilter.ActionFilterSettings.EndingFilterDate.Value.ToShortDateString());
                    }
                    break;
                case ActionPeriodKinds.ForNumberDays:
                    if (this.Module.ActionFilter.ActionFilterSettings.ForNumberDays.HasValue)
                    {
                        diagnostiqueParameters.SetProperty("Filter.ForNumberDays", this.Module.ActionFilter.ActionFilterSettings.ForNumberDays.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    break;
                case ActionPeriodKinds.LastActions:
                    if (this.Module.ActionFilter.ActionFilterSettings.LastActions.HasValue)
                    {
                        diagnostiqueParameters.SetProperty("Filter.LastActions", this.Module.ActionFilter.ActionFilterSettings.LastActions.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    break;
            }
            // The metric value is the elapsed load time in seconds, for example 1.25 for 1250 ms.
            Trace.TrackMetric("InputActionForm.LoadData", chrono.Elapsed.TotalSeconds, diagnostiqueParameters);
        }

        /// <summary>
        /// Effectue un vidage des caches utilisés par la forme actions.
        /// </summary>
        protected override void ClearCache()
        {
            // Each lookup provider is fetched from the module by its description key and emptied,
            // so the next load reads fresh reference data.
            Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Clear();
            Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).Clear();
            Module.InstanceFor<LookupActionSupplyTargetDataProvider>(LookupActionSupplyTargetDataProvider.Description).Clear();
            Module.InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).Clear();
            Module.InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription).Clear();
            Module.InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription).Clear();
            Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).Clear();
            Module.InstanceFor<LookupEquipmentDataProvider>(LookupEquipmentDataProvider.Description).Clear();
            Module.InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).Clear();
            Module.InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.Description).Clear();
            Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).Clear();
            Module.InstanceFor<LookupFarmLaborKindDataProvider>(LookupFarmLaborKindDataProvider.ContextDescription).Clear();
            Module.InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).Clear();
            Module.InstanceFor<LookupPlotSurfaceKindDataProvider>(LookupPlotSurfaceKindDataProvider.ContextDescription).Clear();
            Module.InstanceFor<LookupSupplyBatchNumberDataProvider>(LookupSupplyBatchNumberDataProvider.Description).Clear();
            Module.InstanceFor<CharacteristicDataProvider>(CharacteristicDataProvider.Description).Clear();
            Module.InstanceFor<LookupCharacteristicValueItemsDataProvider>(LookupCharacteristicValueItemsDataProvider.Description).Clear();
            // The base cache is cleared last, after all the form's own lookup caches.
            base.ClearCache();
        }
        #endregion
    }
}
