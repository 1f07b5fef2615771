/*
 * Drives a WPF form that lists plots in a grid beside a detail panel, backed by an InputPlotModule
 * that the constructor builds with a default business-filter module. The constructor wires the
 * search control, the rights-dependent map mode and settings form, command targets and event
 * handlers; the Loaded handler and LoadData then choose the sort order and detail tab. When the
 * form receives a filter parameter, PrepareParamChanged merges it into the current filter before
 * data reloads. Around a reload, LoadData remembers the selected plot ids and current id in two
 * fields, and MasterMoveOnCurrent uses them to reselect matching plots when the harvest year has
 * changed. Grid mouse, wheel and focus handlers recompute the module's IsCurrentCycleChanged flag
 * from the row under the pointer.
 */
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Progiciel.Windows.Input;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using System.Windows;
using Lanlavik.Windows.Controls;
using System.Windows.Data;
using PVCommonAssembly = Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Logique d'interaction pour InputPlotForm.xaml.
    /// </summary>
    public partial class InputPlotForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm
    {
        #region Fields

        /// <summary>
        /// Ids of the plots that were selected the last time LoadData ran with a current item;
        /// FixCurrentPlot maps them into the new harvest year. It starts empty, so the year-change
        /// reselection path is skipped until a selection has been captured.
        /// </summary>
        List<Guid> _oldPlotIds = new List<Guid>();
        /// <summary>
        /// Id of the current plot, captured together with _oldPlotIds; FixCurrentPlot moves to its
        /// counterpart in the new year if there is one. It stays Guid.Empty until a selection has
        /// been captured.
        /// </summary>
        Guid _oldSeletedId = Guid.Empty;

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the module and must run before any access to Module, because the constructor and
        /// InitEvents subscribe to its events. The filter module receives a default settings module
        /// that is created with a null argument.
        /// </summary>
        private void InitializeModule()
        {
            // Initialisation du module globale avec module de filtre par défaut
            PlotBusinessFilterModule businessFilterModule = new PlotBusinessFilterModule(new Lanlavik.PV.Core.Settings.InputDefaultFilterSettingsModule(null));

            // Assigning through the Module setter also stores the module as the PV module and
            // allows map mode on it.
            Module = InputPlotModule.GetInitializedModule(businessFilterModule);

            // Notifies the module that it is ready only after the form has stored it through the
            // setter.
            Module.OnInitialized();
            // Le module est initialisé mais il peut être modifié dans PrepareParamChange
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// Typed view of the base-class module. The getter casts InternalModule, so an object other
        /// than an InputPlotModule in that slot raises InvalidCastException. The setter writes both
        /// base slots.
        /// </summary>
        public InputPlotModule Module
        {
            get { return (InputPlotModule)InternalModule; }
            set 
            { 
                InternalPVModule = value;
                // Every module assigned here is allowed map mode; the constructor separately
                // decides from rights whether the Map display mode is actually offered.
                InternalPVModule.IsModeMapAllowed = true;
                InternalModule = value;
            }
        }

        #endregion

        #region Override Methods
        /// <summary>
        /// Gives the base form a filter editor bound to the module's current business-filter
        /// module, so edits made in that editor act on the filter built in InitializeModule.
        /// </summary>
        protected override BusinessFilterForm GetBusinessFilterForm()
        {
            return new PlotBusinessFilterForm(Module.BusinessFilterModule);
        }

        /// <summary>
        /// Enables grid search on the plot-name column only. The search control's visibility is
        /// bound to ParcelsGenerationLabelOverrideRightType through a reversing converter; if the
        /// binding cannot resolve, FallbackValue keeps the control collapsed.
        /// </summary>
        private void InitializeSearchControl()
        {
            this.IsSearchControlEnabled = true;
            this.SearchColumnNames = new List<string>() { "xPlotNameColumn" };
            this.SetBinding(SearchControlVisibilityProperty, new Binding("ParcelsGenerationLabelOverrideRightType")
            { Converter = new PV.Common.Converter.ReverseRightTypeConverter(), FallbackValue = Visibility.Collapsed });
        }

        #endregion

        #region Constructeurs
        public InputPlotForm()
        {
            // Started first so that the opening time reported by InputPlotForm_Loaded covers
            // component creation and module setup.
            _stopWatch = System.Diagnostics.Stopwatch.StartNew();

            // Le design initialize les choses
            InitializeComponent();
            // Must follow InitializeComponent because it binds on the generated controls.
            InitializeSearchControl();
            this.xNavigator.LinkedDataGrid = this.xPlotList;

            // Module is created only here; every later line that touches Module or its events
            // depends on this call.
            InitializeModule();

            Module.AddingPlot += Module_AddingPlot;

            // The Map display mode is added only when the function with this key exists and its
            // right is Authorized; a null function or any other right leaves the form without map
            // mode.
            Lanlavik.Rights.Function functionPlanCulture = FunctionManager.Instance.GetFunction("114");
            if (functionPlanCulture != null && functionPlanCulture.RightType == Lanlavik.Rights.RightType.Authorized)
            {
                this.AllowedDisplayDataModes.Add(DisplayDataModesAvailables.Map);
            }

            // Subscribes form, grid and module events; it must come after InitializeModule because
            // it dereferences Module and its CurrentItems.
            this.InitEvents();

            // Initial detail tab index; InputPlotForm_Loaded and LoadData later set it to 0 or 2
            // depending on whether plots are loaded.
            this.xInputPlotDetailControl.xPlotTabControl.SelectedIndex = 2;

            // The settings form proxy is attached only when this function exists and its right is
            // Authorized. The function is fetched twice, once for the null check and once for the
            // right.
            if (FunctionManager.Instance.GetFunction("C_ClientSettings") != null
                && FunctionManager.Instance.GetFunction("C_ClientSettings").RightType == Lanlavik.Rights.RightType.Authorized)
                this.ShowSettingOn = typeof(Lanlavik.PV.Core.Settings.InputPlotSettingsFormProxy);

            // Points each import and export control's command at this form so the command is
            // routed to it; InputPlotForm_Closed sets these targets back to null.
            this.xImportTelepacIsletField.CommandTarget = this;
            this.xImportTelepacIsletField_Islet.CommandTarget = this;
            this.xImportSHPField.CommandTarget = this;
            this.xImportAgroEDI.CommandTarget = this;
            this.xImportSHPIslet.CommandTarget = this;
            this.xImportSHPFieldFull.CommandTarget = this;
            this.xImportAPIASHP.CommandTarget = this;
            this.xImportSHPRPAIslet.CommandTarget = this;
            this.xImportPACOnWebSHP.CommandTarget = this;
            this.xExportWizardPlotEDIAction.CommandTarget = this;
            this.xExportWizardActionZIP.CommandTarget = this;
            this.xExportWizardActionFullZIP.CommandTarget = this;
            this.xExportWizardPlotActionZIP.CommandTarget = this;
            this.xExportWizardPlotActionFullZIP.CommandTarget = this;
            this.xExportWizardPlotSHPAction.CommandTarget = this;
            this.xImportWizardExclusionCause.CommandTarget = this;
            this.xImportDXFPlot.CommandTarget = this;
            this.xImportGeofoliaPlotAction.CommandTarget = this;
            this.xImportDXFIslet.CommandTarget = this;
            this.xImportSecondaryObjectSHP.CommandTarget = this;
            this.xImportSecondaryObjectDXF.CommandTarget = this;
            this.xImportCadastralPlotAndPlotCSV.CommandTarget = this;
            this.xImportCadastralPlotCSV.CommandTarget = this;
            this.xImportCadastralPlotSHP.CommandTarget = this;
            this.xImportCadastralPlotDXF.CommandTarget = this;
            this.xImportTelepacUpdatePlot_Plot.CommandTarget = this;
            this.xImportTelepacUpdatePlot_Islet.CommandTarget = this;
            this.xExportSecondaryObjectSHP.CommandTarget = this;
            this.xImportWizardIntraPlotData.CommandTarget = this;
            this.xImportWizardELMID.CommandTarget = this;
            this.xImportELMID.CommandTarget = this;
            this.xImportWizardAgateSHP.CommandTarget = this;
            this.xImportWizardGelan.CommandTarget = this;
            // After a column sort, the module recomputes its common visual data for the new order.
            this.xPlotList.Sorted += PlotList_Sorted;
            // Gives the diagnosis commands the display mode that is current at construction;
            // InputPlotForm_DisplayDataModeChanged updates them afterwards.
            InitDiagnosisCommandParameter();
            // When the grid's settings form regenerates group descriptions, the module reevaluates
            // whether each group shares one surface unit.
            this.xPlotList.SettingsFormGeneratingGroupDescription += this.XPlotList_SettingsFormGeneratingGroupDescription;

            this._changedModeStopWatch = true;
        }

        private void XPlotList_SettingsFormGeneratingGroupDescription(object sender, SettingFormGeneratingGroupDescriptionEventArgs e)
        {
            Module.ReinitializeIsSameSurfaceUnitInGroup();
        }

        /// <summary>
        /// Every handler attached here stays attached for the form's lifetime except Loaded, which
        /// detaches itself after its first run.
        /// </summary>
        private void InitEvents()
        {
            this.PrepareParamChanged += InputPlotForm_PrepareParamChanged;
            this.Loaded += InputPlotForm_Loaded;
            this.Closed += InputPlotForm_Closed;
            this.DisplayDataModeChanged += InputPlotForm_DisplayDataModeChanged;
            this.xPlotList.Sorted += PlotList_Sorted;
            this.xFilterDateDatePicker.KeyUp += XFilterDateDatePicker_KeyUp;
            this.Module.HarvestYearChanged += Module_HarvestYearChanged;
            // Reacts to additions and removals in the loaded plot list, including resetting the
            // detail tab when the list becomes empty.
            this.Module.CurrentItems.CollectionChanged += CurrentItems_CollectionChanged;
            this.Module.PropertyChanged += Module_PropertyChanged;
            this.Module.ShowCutModale += this.Module_ShowCutModale;
            this.xPlotList.PreviewMouseWheel += PlotList_PreviewMouseWheel;
            this.xPlotList.PreviewLostKeyboardFocus += PlotList_PreviewLostKeyboardFocus;
            this.xPlotList.PreviewMouseDown += PlotList_PreviewMouseDown;
            this.xPlotList.PreviousDataValueCopying += this.PlotList_PreviousDataValueCopying;
            this.PreviewKeyDown += this.InputPlotForm_PreviewKeyDown;
        }

        /// <summary>
        /// Return only moves focus to the filter-by-date button. Any other key sets that button's
        /// right to Authorized, which is how typing a date enables it.
        /// </summary>
        private void XFilterDateDatePicker_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.xFilterByDateButton.Focus();

                return;
            }

            this.Module.FilterByDateButtonRightType = Lanlavik.Rights.RightType.Authorized;
        }

        /// <summary>
        /// Escape clears the business result on the current plot's surfaces. With no current item
        /// or no surfaces nothing happens, and the key is not marked handled, so routing continues.
        /// </summary>
        private void InputPlotForm_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape && this.Module.CurrentItems.CurrentItem?.PlotSurfaces != null)
            {
                this.Module.CurrentItems.CurrentItem.PlotSurfaces.ClearBusinessResult();
            }
        }

        /// <summary>
        /// On close, the form sends client data through the sender, runs the diagnosis send,
        /// disposes the detail control, and then clears command targets so those controls stop
        /// referencing the closed form.
        /// </summary>
        private void InputPlotForm_Closed(object sender, EventArgs e)
        {
            this.SendSpotifarm();

            this.Module.LaunchMileosDiagnosisAndSendDatas();

            this.xInputPlotDetailControl.Dispose();

            xImportTelepacIsletField.CommandTarget = null;
            xImportTelepacIsletField_Islet.CommandTarget = null;
            xImportSHPField.CommandTarget = null;
            xImportAgroEDI.CommandTarget = null;
            xImportSHPIslet.CommandTarget = null;
            xImportSHPFieldFull.CommandTarget = null;
            xImportAPIASHP.CommandTarget = null;
            xImportSHPRPAIslet.CommandTarget = null;
            xExportWizardActionZIP.CommandTarget = null;
            xExportWizardPlotActionZIP.CommandTarget = null;
            xExportWizardPlotEDIAction.CommandTarget = null;
            xExportWizardPlotSHPAction.CommandTarget = null;
            xImportWizardSecondaryObject.CommandTarget = null;
            xImportWizardExclusionCause.CommandTarget = null;
            xImportDXFPlot.CommandTarget = null;
            xImportGeofoliaPlotAction.CommandTarget = null;
            xImportDXFIslet.CommandTarget = null;
            xImportSecondaryObjectSHP.CommandTarget = null;
            xImportSecondaryObjectDXF.CommandTarget = null;
            xImportCadastralPlotAndPlotCSV.CommandTarget = null;
            xImportCadastralPlotCSV.CommandTarget = null;
            xImportCadastralPlotSHP.CommandTarget = null;
            xImportCadastralPlotDXF.CommandTarget = null;
            xImportPACOnWebSHP.CommandTarget = null;
            xImportTelepacUpdatePlot_Plot.CommandTarget = null;
            xImportTelepacUpdatePlot_Islet.CommandTarget = null;
            xExportSecondaryObjectSHP.CommandTarget = null;
            xImportWizardELMID.CommandTarget = null;
            xImportELMID.CommandTarget = null;
            xImportWizardAgateSHP.CommandTarget = null;
            xImportWizardGelan.CommandTarget = null;
        }

        /// <summary>
        /// Sends only when the module already holds a sender. LoadData creates one after a
        /// successful connection, so before that this call does nothing.
        /// </summary>
        private void SendSpotifarm()
        {
            this.Module.SpotifarmSender?.Send(PV.Core.Spotifarm.SpotifarmCommand.Manager.Client);
        }

        /// <summary>
        /// Handles the parameter passed when the form is opened or reused. A PlotFilter brings its
        /// own settings. A DefaultFilterSettings is accepted only with at least one farm id, and
        /// then only its farm, farm group and, conditionally, company ids are merged into a clone
        /// of the current filter. Any other parameter skips the filter block.
        /// </summary>
        private void InputPlotForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            if (e.Param is PlotFilter || (e.Param is DefaultFilterSettings && ((DefaultFilterSettings)e.Param).FarmIds.Count > 0))
            {
                DefaultFilterSettings defaultFilterSettings;
                if (e.Param is PlotFilter)
                    defaultFilterSettings = ((PlotFilter)e.Param).DefaultFilterSettings;
                else
                {
                    var defaultFilterFromOtherForm = (DefaultFilterSettings)e.Param;

                    // Cloned so that the current filter keeps its values until
                    // OverrideDefaultFilterSettings applies the merged copy.
                    defaultFilterSettings = this.GetCurrentFilter().Clone();
                    defaultFilterSettings.FarmIds = defaultFilterFromOtherForm.FarmIds;
                    defaultFilterSettings.FarmGroupIds = defaultFilterFromOtherForm.FarmGroupIds;
                    // Company ids are replaced only when the current filter already has some. For
                    // example, current [A] with incoming [B] gives [B], while current [] with
                    // incoming [B] stays [].
                    if (defaultFilterSettings.CompanyIds.Count > 0)
                    {
                        defaultFilterSettings.CompanyIds = defaultFilterFromOtherForm.CompanyIds;
                    }
                }

                // Change la feuille active si on est en mode map
                if (this.Module.IsMapMode && !this.Module.IsMainSheetActive)
                {
                    // In map mode with a secondary sheet active, switches back to the lookup sheet
                    // before the filter is applied.
                    this.Module.SheetModule.SetActiveSheet(this.Module.LookupModuleSheet.Id);
                }                

                // Applies the merged settings. The module's PlotFilter is then pointed at the same
                // object, so both hold one settings instance, and that instance is saved.
                this.OverrideDefaultFilterSettings(defaultFilterSettings, null, true, true);

                // Correction du bug : Probleme dans le filtre des parcelles après l'ouverture d'un nouveau ruban Assolement par le ruban parcelle
                if (Module.PlotFilter != null)
                {
                    Module.PlotFilter.DefaultFilterSettings = defaultFilterSettings;
                }

                SaveDefaultFilterSettings(defaultFilterSettings);
            }

            // A parameter whose ToString gives "RibbonPAC" flags the launch origin and sets tab
            // index 10. This check runs whether or not the filter block ran.
            if (e.Param != null && e.Param.ToString() == "RibbonPAC")
            {
                this.Module.IsLaunchedFromRibbonPAC = true;
                this.Module.CurrentTabControlIndex = 10;
            }
        }

        /// <summary>
        /// Runs only once, because it detaches itself; later reloads rely on LoadData for sorting
        /// and tab choice. It reports the plot count and display mode along with the opening time
        /// measured since construction.
        /// </summary>
        private void InputPlotForm_Loaded(object sender, RoutedEventArgs e)
        {
            Lanlavik.Diagnostics.Tracing.TraceMetricParameters parameters = new Lanlavik.Diagnostics.Tracing.TraceMetricParameters();

            // Tri sur code de parcelle par défaut
            this.Module.AddSort();

            // on regarde si liste de parcelle vide on affiche la tab carte
            if (this.Module.CurrentItems.Count > 0)
            {
                // With plots loaded, tab index 2 is selected; an empty list gives index 0.
                this.xInputPlotDetailControl.xPlotTabControl.SelectedIndex = 2;
            }
            else
            {
                this.xInputPlotDetailControl.xPlotTabControl.SelectedIndex = 0;
            }

            this.Loaded -= InputPlotForm_Loaded;

            // The count is formatted with the invariant culture so the metric value does not
            // depend on the user's locale.
            parameters.SetProperty("NombreParcelles", this.Module.CurrentItems.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("Mode", this.CurrentDisplayDataMode.ToString());
            StopStopwatch("Assolement_Ouverture", parameters);
        }

        /// <summary>
        /// Only in text mode, adding a plot of kind Field or Site switches the detail panel to tab
        /// 0; other kinds, and any other display mode, leave the tab unchanged.
        /// </summary>
        private void Module_AddingPlot(object sender, AddingPlotEventArgs e)
        {
            if (this.CurrentDisplayDataMode == DisplayDataModesAvailables.Text)
            {
                switch (e.PVPlotKinds)
                {
                    case Common.Parcels.Plot.PVPlotKinds.Field:
                    case Common.Parcels.Plot.PVPlotKinds.Site:
                        this.xInputPlotDetailControl.xPlotTabControl.SelectedIndex = 0;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Gives the diagnosis commands the new mode. On entering Map, the grid's user filters are
        /// cleared and the selection is rebuilt from the ids selected before: plots with a map
        /// object id are passed as the first set and plots without one as the second. For example,
        /// a selection {A with map object, B without} passes A first and B second. The stopwatch
        /// stops under a name ending in the mode.
        /// </summary>
        private void InputPlotForm_DisplayDataModeChanged(object sender, Lanlavik.ValueChangedEventArgs e)
        {
            this.InitDiagnosisCommandParameter();

            if (this.CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
            {
                // Ids are captured first so that the selection can be rebuilt after the user
                // filters are cleared.
                var selectedItemIds = Module.CurrentItems.SelectedItems.Select(i => i.Id).ToList();
                this.xPlotList.ClearUserFilters();
                // Mettre à jour la sélection après s'être assuré que tous les éléments sélectionnables correspondent à ce qu’on avait avant.
                this.Module.CurrentItems.UpdateSelection(this.Module.CurrentItems.Where(item => selectedItemIds.Contains(item.Id) && !item.MapObjectId.IsNullOrEmpty()),
                    this.Module.CurrentItems.Where(item => selectedItemIds.Contains(item.Id) && item.MapObjectId.IsNullOrEmpty()));
            }

            StopStopwatch("Assolement_Mode_" + this.CurrentDisplayDataMode?.ToString(), null);
        }

        /// <summary>
        /// If the event's year differs from the filter's year, an edit is opened and the new year
        /// is set; if the years are equal, data reloads directly. Any open edit is then ended, and
        /// in both cases the filter item is refreshed.
        /// </summary>
        private void Module_HarvestYearChanged(object sender, HarvestYearChangedEventArgs e)
        {
            if (this.Module.DefaultFilterModule.CurrentItem.HarvestYearId != e.HarvestYearId)
            {
                this.Module.DefaultFilterModule.CurrentItem.BeginEdit();
                this.Module.DefaultFilterModule.CurrentItem.HarvestYearId = e.HarvestYearId;
            }
            else
            {
                this.RefreshData();
            }


            if (this.Module.DefaultFilterModule.CurrentItem.IsEditing)
            {
                this.Module.DefaultFilterModule.CurrentItem.EndEdit();
            }
            this.Module.DefaultFilterModule.CurrentItem.Refresh();
        }

        /// <summary>
        /// An empty plot list resets the detail tab to index 0. Both printing commands are
        /// refreshed on every change so their availability follows the list.
        /// </summary>
        private void CurrentItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.Module.CurrentItems.Count == 0)
            {
                this.xInputPlotDetailControl.xPlotTabControl.SelectedIndex = 0;
            }

            PV.Core.Printing.FieldSelection.PlotPrintingCommand.PrintingCommand.Refresh();
            PV.Core.Printing.FarmSelection.FarmPrintingCommand.PrintingCommand.Refresh();
        }

        /// <summary>
        /// Only TimeLineEndDate is handled. The crop tab's timeline is rearranged when that tab's
        /// content is a CropTabContent; otherwise nothing happens.
        /// </summary>
        private void Module_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TimeLineEndDate")
            {
                var cropTabContent = this.xInputPlotDetailControl.xCropExtendedTabItem.Content as Parcels.Plot.TabItemControl.CropTabContent;
                if (cropTabContent != null)
                {
                    cropTabContent.xTimeLine.ArrangeItems();
                }
            }
        }

        /// <summary>
        /// Chooses the current plot after the master list moves, comparing the harvest year before
        /// and after the filter change; year ids that are empty or unknown count as year 0.
        /// Afterwards, the OAD command is refreshed whenever a current plot exists.
        /// </summary>
        protected override void MasterMoveOnCurrent()
        {
            int oldHarvestYear = GetHarvestYear(this.Module.PlotFilter.OldHarvestYearId);
            int newHarvestYear = GetHarvestYear(this.Module.PlotFilter.DefaultFilterSettings.HarvestYearId);
            FixCurrentPlot(oldHarvestYear, newHarvestYear);

            if (this.Module.CurrentItems.CurrentItem != null)
                this.Module.ConsultOADCommand.Refresh();

            // Applies only on tab index 9 when the current plot has no Actions loaded.
            if (this.Module.CurrentTabControlIndex == 9 && this.Module.CurrentItems.CurrentItem != null && this.Module.CurrentItems.CurrentItem.Actions == null)
            {
                // Reassigning the same item would raise no change, so the selection is set to null
                // in between to make the tab rebind.
                object previousSelected = this.xInputPlotDetailControl.xPlotTabControl.SelectedItem;
                this.xInputPlotDetailControl.xPlotTabControl.SelectedItem = null;
                this.xInputPlotDetailControl.xPlotTabControl.SelectedItem = previousSelected;
            }
        }

        /// <summary>
        /// When the year is unchanged, a current plot hidden from the master moves the view to its
        /// first item; otherwise base behaviour applies. When the year has changed, with saved ids
        /// and a known old year, the module maps the saved plots to the new year. Mapped plots are
        /// selected and the view moves to the counterpart of the saved current id. For example,
        /// saved {P1, P2} with current P2 and mapping {P1→Q1} selects Q1 and makes it current.
        /// Without a mapping, saved ids or a known old year, base behaviour applies.
        /// </summary>
        private void FixCurrentPlot(int oldHarvestYear, int newHarvestYear)
        {
            if (oldHarvestYear == newHarvestYear)
            {
                if (this.Module.CurrentItems.CurrentItem != null && !this.Module.CurrentItems.CurrentItem.IsVisibleInMaster)
                {
                    this.Module.CurrentItems.MoveCurrentToFirst();
                    return;
                }
                else
                {
                    base.MasterMoveOnCurrent();
                    return;
                }
            }

            if (_oldPlotIds.Any() && oldHarvestYear != 0)
            {
                var dicOldPlotsInProject = this.Module.GetPlotViewInNewHarvestYear(_oldPlotIds, oldHarvestYear, newHarvestYear);

                if (dicOldPlotsInProject != null && dicOldPlotsInProject.Any())
                {
                    PlotView toMoveTo = null;
                    // Falls back to the first dictionary entry when the previously current plot
                    // has no counterpart in the new year.
                    if (!dicOldPlotsInProject.TryGetValue(_oldSeletedId, out toMoveTo))
                    {
                        toMoveTo = dicOldPlotsInProject.First().Value;
                    }

                    // Selection is added, not replaced: plots absent from the mapping keep
                    // whatever IsSelected value they had.
                    foreach (var plot in this.Module.CurrentItems)
                    {
                        if (dicOldPlotsInProject.Any(p => p.Value.Id == plot.Id))
                        {
                            plot.IsSelected = true;
                        }
                    }
                    this.Module.CurrentItems.MoveCurrentTo(toMoveTo);
                }
                else
                {
                    base.MasterMoveOnCurrent();
                }

                // Whenever the changed-year path runs with saved ids, the first list item, not
                // necessarily the current one, has its load history marked invalid.
                if (this.Module.CurrentItems.Count > 0)
                {
                    this.Module.CurrentItems[0].IsLoadHistoryInvalidated = true;
                }
            }
            else
            {
                base.MasterMoveOnCurrent();
            }
        }

        /// <summary>
        /// Converts a harvest-year id to its YearId through the lookup provider. An empty id, or an
        /// id the provider returns no entity for, yields 0, which FixCurrentPlot treats as an
        /// unknown year.
        /// </summary>
        private int GetHarvestYear(Guid harvestYearId)
        {
            int year = 0;
            if (!harvestYearId.IsNullOrEmpty())
            {
                var harvestYear = this.Module.InstanceFor<PV.Core.List.HarvestYear.LookupHarvestYearDataProvider>(PV.Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestYearId);
                if (harvestYear != null)
                {
                    year = harvestYear.YearId;
                }
            }
            return year;
        }

        /// <summary>
        /// Reload sequence: send client data, rebuild the characteristic columns, remember the
        /// selection, load through the module with timing, create a sender if allowed, refresh the
        /// view, end any module edit, re-sort, pick the tab and recompute visual data. The module's
        /// load result is returned unchanged.
        /// </summary>
        protected override bool LoadData()
        {
            SendSpotifarm();

            // Colonnes dynamiques
            Characteristic.CharacteristicColumnHelper.InitCharacteristicColumns(this.Module, this.xPlotList, PV.Common.Concept.Plot);

            // Si une liste de parcelles est selectionnée on stock les parcelles et la parcelle sélectionnée afin d'en faire un re-select après le LoadData
            if (this.Module.CurrentItems.CurrentItem != null && this.Module.CurrentItems.SelectedItems != null && this.Module.CurrentItems.SelectedItems.Any())
            {
                // Captured only when a current item exists and at least one item is selected.
                // Otherwise the previous capture is kept, and FixCurrentPlot may still use it.
                this._oldPlotIds = this.Module.CurrentItems.SelectedItems.Select(item => item.Id).ToList();
                this._oldSeletedId = this.Module.CurrentItems.CurrentItem.Id;
            }

            // Only Module.LoadData is timed; Diagnostic reports that duration with the loaded
            // count and the filter.
            System.Diagnostics.Stopwatch chrono = System.Diagnostics.Stopwatch.StartNew();
            bool result = this.Module.LoadData();
            chrono.Stop();
            this.Diagnostic(chrono);

            // A sender is created only when none exists, the toolbar right is not None, the
            // manager is configured, the reload is not from an islet, and Connect returns true. A
            // failed connection leaves the sender null, so a later load tries again.
            if (this.Module.SpotifarmSender == null && Lanlavik.PV.UIContracts.Menus.ToolBarRightsManager.Instance.SpotifarmRightType != Lanlavik.Rights.RightType.None)
            {
                if (Spotifarm.SpotifarmCommand.Manager.IsConfigured && !this.Module.IsReloadingFromIslet)
                {
                    if (Spotifarm.SpotifarmCommand.Manager.Connect())
                    {
                        this.Module.SpotifarmSender = new SpotifarmSender();
                    }
                }
            }

            // Only to create new View for OAD even if the user didnt open the OAD Module
            this.Module.CurrentItems.Refresh();
            // Ends an edit left open after the load so the module is not left in edit mode.
            if (this.Module.IsEditing)
            {
                this.Module.EndEdit();
            }

            // Tri sur code de parcelle par défaut
            this.Module.AddSort();

            // on regarde si liste de parcelle vide on affiche la tab carte
            if (!this.Module.CurrentItems.Any())
            {
                // An empty list chooses tab index 0 and a non-empty list chooses 2, matching
                // InputPlotForm_Loaded.
                this.Module.CurrentTabControlIndex = 0;
            }
            else
            {
                Module.CurrentTabControlIndex = 2;
            }

            // Recomputed last, after sorting, as PlotList_Sorted also does after a user sort.
            this.Module.InitializeVisualCommonData();

            return result;
        }

        /// <summary>
        /// Public hook that asks the module to refresh intra-plot data after an import.
        /// </summary>
        public void RefreshIntra()
        {
            this.Module.RefreshIntraAfterImport();
        }

        /// <summary>
        /// Builds metric properties from the count, display mode id and filter lists, then tracks
        /// the elapsed seconds. CityIds hold strings that are parsed with Guid.Parse, so an entry
        /// that is not a Guid throws FormatException here; a null list is reported as null.
        /// </summary>
        private void Diagnostic(System.Diagnostics.Stopwatch chrono)
        {
            Lanlavik.Diagnostics.Tracing.TraceMetricParameters parameters = new Lanlavik.Diagnostics.Tracing.TraceMetricParameters();
            parameters.SetProperty("Count", this.Module.CurrentItems.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.SetProperty("DisplayMode", this.CurrentDisplayDataMode.Id);
            Common.DiagnosticsHelper.SetFilter(parameters, this.Module.PlotFilter.DefaultFilterSettings);
            Common.DiagnosticsHelper.SetProperty(parameters, "Filter.CropIds", this.Module.PlotFilter.CropIds);
            Common.DiagnosticsHelper.SetProperty(parameters, "Filter.PACCropIds", this.Module.PlotFilter.PACCropIds);
            Common.DiagnosticsHelper.SetProperty(parameters, "Filter.VarietyIds", this.Module.PlotFilter.VarietyIds);
            if (this.Module.PlotFilter.CityIds != null)
            {
                Common.DiagnosticsHelper.SetProperty(parameters, "Filter.CityIds", this.Module.PlotFilter.CityIds.Select(item => Guid.Parse(item)));
            }
            else
            {
                Common.DiagnosticsHelper.SetProperty(parameters, "Filter.CityIds", (IEnumerable<Guid>)null);
            }

            Lanlavik.Diagnostics.Trace.TrackMetric("InputPlotForm.LoadData", chrono.Elapsed.TotalSeconds, parameters);
        }

        /// <summary>
        /// Detaches the detail control's data context while a modal is open; AfterShowModale
        /// restores it to the module.
        /// </summary>
        protected override void BeforeShowModale()
        {
            this.xInputPlotDetailControl.DataContext = null;
        }

        protected override void AfterShowModale()
        {
            this.xInputPlotDetailControl.DataContext = this.Module;
        }

        /// <summary>
        /// Shows the cut dialog unless the form is in map mode on a secondary sheet; in that case
        /// e.IsValidate stays as the sender set it. Forced validation of the active form is
        /// switched off for the dialog and back on afterwards, and IsValidate becomes true only for
        /// an OK result.
        /// </summary>
        private void Module_ShowCutModale(object sender, Lanlavik.PV.Core.Map.UIMapForm.CutEventArgs e)
        {
            if (this.Module.IsMainSheetActive || !this.Module.IsMapMode)
            {
                CutPlotControl cutPanel = new CutPlotControl();
                var modalCut = new Lanlavik.PV.Common.UIModalForm(this.Module, cutPanel, Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.CutAField"));
                this.SetValue(Windows.Controls.ValidationScopeManager.CanForceValidationActiveFormProperty, false);
                e.IsValidate = modalCut.ShowDialog(false) == Lanlavik.Windows.DialogResult.Ok;
                this.SetValue(Windows.Controls.ValidationScopeManager.CanForceValidationActiveFormProperty, true);
            }
        }

        /// <summary>
        /// Mise à jour de l'indicateur 'En cours' pour ne pas écraser la culture de la parcelle en cours dans la grille.
        /// </summary>
        private void IsCurrentCycleChanged(System.Windows.DependencyObject originalSource)
        {
            // The source may itself be the row or list item. Otherwise the loop walks up the
            // visual parents until it finds one or GetParent returns null; sources that are not a
            // Visual are not walked.
            var itemRow = originalSource as Microsoft.Windows.Controls.DataGridRow;
            var listViewItem = originalSource as System.Windows.Controls.ListViewItem;
            PlotView plotSelect = null;

            // Recherche des visuels parent
            if (originalSource is System.Windows.Media.Visual)
            {
                while (originalSource != null && itemRow == null && listViewItem == null)
                {
                    originalSource = System.Windows.Media.VisualTreeHelper.GetParent(originalSource);
                    itemRow = originalSource as Microsoft.Windows.Controls.DataGridRow;
                    listViewItem = originalSource as System.Windows.Controls.ListViewItem;
                }
            }

            // A grid row takes precedence over a list item. A hit on anything else leaves
            // plotSelect null, which makes the flag false.
            if (itemRow != null && itemRow.Item is PlotView)
            {
                plotSelect = itemRow.Item as PlotView;
            }
            else if (listViewItem != null && listViewItem.Content is PlotView)
            {
                plotSelect = listViewItem.Content as PlotView;
            }

            // True only when the pointed plot and the current plot both have crops, the list is
            // editing, and their MainPlotIds differ, that is, when the pointer targets a different
            // plot while one is being edited.
            this.Module.IsCurrentCycleChanged = plotSelect != null
                && plotSelect.PlotCrop != null
                && this.Module.CurrentItems.IsEditing
                && this.Module.CurrentItems.CurrentItem != null
                && this.Module.CurrentItems.CurrentItem.PlotCrop != null
                && plotSelect.PlotCrop.MainPlotId != this.Module.CurrentItems.CurrentItem.PlotCrop.MainPlotId;
        }

        private void PlotList_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Runs only when both views have a current item and those items differ.
            if (this.Module.CurrentItems.CurrentItem != null && this.Module.CurrentPlots.CurrentItem != null && this.Module.CurrentItems.CurrentItem != this.Module.CurrentPlots.CurrentItem)
            {
                // Nécessaire lorsqu'une ligne est sélectionnée dans la grille et que l'utilisateur fait un click dans la vue détaillée.
                // Le fait de maintenir l'élément courant dans la grille fait en sorte que la grille puisse se remettre à jour à la sortie du mode d'édition
                this.Module.CurrentPlots.MoveCurrentTo(this.Module.CurrentItems.CurrentItem);
            }
        }

        /// <summary>
        /// Base handling runs first. The flag is recomputed only when the pointer is over the grid,
        /// even though every preview mouse-down on the form passes through here.
        /// </summary>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            if (this.xPlotList.IsMouseOver)
            {
                this.IsCurrentCycleChanged((DependencyObject)e.OriginalSource);
            }
        }

        private void PlotList_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Scrolling the wheel over the grid recomputes the flag from the element under the
            // wheel.
            this.IsCurrentCycleChanged((DependencyObject)e.OriginalSource);
        }

        /// <summary>
        /// Controls copying the previous row's value into the current row. PAC crop and variety are
        /// copied only when both rows share a CropId; otherwise Handled cancels the copy.
        /// Specification and soil-kind columns never copy. For the crop column, the crop id is
        /// copied inside an edit, and the name follows once the ids are equal. Other columns use
        /// the default copy.
        /// </summary>
        private void PlotList_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            if (e.LostFocusColumn == this.xPlotPACCropColumn || e.LostFocusColumn == this.xPlotVarietyColumn)
            {
                var previousItem = (PlotView)e.PreviousItem;
                var currentItem = (PlotView)e.CurrentItem;
                if (currentItem.PlotCrop.CropId != previousItem.PlotCrop.CropId)
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.LostFocusColumn == this.xPACAssociatedPlotSpecificationColumn || e.LostFocusColumn == this.xPACSpecificationColumn || e.LostFocusColumn == this.xPlotSoilKindColumn)
            {
                e.Handled = true;
                return;
            }
            else if (e.LostFocusColumn == this.xPlotCropColumn)
            {
                var previousItem = (PlotView)e.PreviousItem;
                var currentItem = (PlotView)e.CurrentItem;
                currentItem.PlotCrop.BeginEdit();
                currentItem.PlotCrop.CropId = previousItem.PlotCrop.CropId;
                if (Object.Equals(currentItem.PlotCrop.CropId, previousItem.PlotCrop.CropId))
                {
                    currentItem.PlotCrop.CropName = previousItem.PlotCrop.CropName;
                }
            }
        }

        private void PlotList_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Uses the element that receives focus, not the one losing it, so the flag reflects
            // the destination row.
            this.IsCurrentCycleChanged((DependencyObject)e.NewFocus);
        }

        private void PlotList_Sorted(object sender, Microsoft.Windows.Controls.DataGridColumnEventArgs e)
        {
            this.Module.InitializeVisualCommonData();
        }

        /// <summary>
        /// When focus comes from an ExtendedButton of type PreviewChangeForFocus and plots are
        /// loaded, focus is sent to the grid after a delay. The null checks cover calls made before
        /// the module exists.
        /// </summary>
        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            ExtendedButton extendedButton = e.OldFocus as ExtendedButton;
            if (extendedButton != null && extendedButton.Type == ExtendedButtonType.PreviewChangeForFocus
                && this.Module != null
                && this.Module.CurrentItems != null
                && this.Module.CurrentItems.Any())
            {
                Runtime.InteropServices.FocusHelper.DelayedFocus(this.xPlotList);
            }
        }

        /// <summary>
        /// Diagnosis buttons get the current display mode as their command parameter. This runs at
        /// construction and on every mode change, so the parameter follows the mode.
        /// </summary>
        private void InitDiagnosisCommandParameter()
        {
            this.xStartPlotsDiagnosis.CommandParameter = this.CurrentDisplayDataMode;
            this.xDiagnosisPACData.CommandParameter = this.CurrentDisplayDataMode;
            this.xDiagnosisPACMap.CommandParameter = this.CurrentDisplayDataMode;
            this.xFertiDiagnosis.CommandParameter = this.CurrentDisplayDataMode;
            this.xDiagnosisIsletPACData.CommandParameter = this.CurrentDisplayDataMode;
            this.xDiagnosisIsletPACMap.CommandParameter = this.CurrentDisplayDataMode;
            this.xSpecificationDiagnosis.CommandParameter = this.CurrentDisplayDataMode;
        }

        /// <summary>
        /// Empties each lookup provider's cache before the base cache is cleared, so later lookups
        /// are not served from the old entries.
        /// </summary>
        protected override void ClearCache()
        {
            this.Module.InstanceFor<Core.Supply.LookupSupplyDataProvider>(Core.Supply.LookupSupplyDataProvider.Description).Clear();
            this.Module.InstanceFor<Core.List.Crop.LookupCropDataProvider>(Core.List.Crop.LookupCropDataProvider.Description).Clear();
            this.Module.InstanceFor<Core.List.Crop.LookupVarietyDataProvider>(Core.List.Crop.LookupVarietyDataProvider.Description).Clear();
            this.Module.InstanceFor<Core.Analysis.SoilAnalysis.LookupSoilAnalysisDataProvider>(Core.Analysis.SoilAnalysis.LookupSoilAnalysisDataProvider.Description).Clear();
            this.Module.InstanceFor<Core.Parcels.Islet.LookupIsletDataProvider>(Core.Parcels.Islet.LookupIsletDataProvider.Description).Clear();
            this.Module.InstanceFor<Core.List.Unit.LookupUnitDataProvider>(Core.List.Unit.LookupUnitDataProvider.ApplicationDescription).Clear();
            this.Module.InstanceFor<Core.Third.Farm.LookupFarmDataProvider>(Core.Third.Farm.LookupFarmDataProvider.Description).Clear();
            this.Module.InstanceFor<Core.Location.CityDataProvider>(Core.Location.CityDataProvider.Description).Clear();
            this.Module.InstanceFor<Core.Parcels.CadastralPlot.LookupCadastralPlotDataProvider>(Core.Parcels.CadastralPlot.LookupCadastralPlotDataProvider.Description).Clear();
            this.Module.InstanceFor<Core.Fertilizing.FertiCeiling.LookupFertiCeilingDataProvider>(Core.Fertilizing.FertiCeiling.LookupFertiCeilingDataProvider.Description).Clear();
            this.Module.InstanceFor<LookupSpecificationDataProvider>(LookupSpecificationDataProvider.Description).Clear();
            this.Module.InstanceFor<Core.Mileos.LookupMileosTechnicianDataProvider>(Core.Mileos.LookupMileosTechnicianDataProvider.Description).Clear();

            base.ClearCache();
        }

        #endregion

        /// <summary>
        /// Symbol of the module's plot unit, or, when the module has none, of the domain surface
        /// unit taken from the unit settings; empty string when neither resolves.
        /// </summary>
        public string DomainSurfaceUnitSymbol
        {
            get
            {
                var unit = Module.PlotUnit;
                if (unit == null)
                {
                    var plotSurfaceUnit = Common.Parcel.ParcelRule.GetPlotKindSurfaceUnit(Core.Settings.SettingsManager.GetSettings<Common.Settings.UnitSettings>(), PVCommonAssembly.Parcels.PlotKindSurfaceUnitType.Domain);
                    unit = Module.LookupUnitDataProvider.GetEntity(plotSurfaceUnit.UnitId);
                }
                return unit == null ? String.Empty : unit.Symbol;
            }
        }

        /// <summary>
        /// Exposes the module's surface-unit symbols, keyed by int, for binding.
        /// </summary>
        public Dictionary<int, string> SurfaceUnitSymbols
        {
            get
            {
                return Module.SurfaceUnitSymbols;
            }
        }
    }
}
