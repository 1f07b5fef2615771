/*
 * Shows a synthesis of plots, with operation and harvest charts that share one PlotSynthesisModule
 * built over a plot business filter module. The constructor builds the ribbon and the module
 * first, then subscribes to parameter changes, Loaded, default-filter changes and Closed. Most
 * reloads go through ApplyFilterOnData, which does nothing while the business filter dialog is
 * open. Otherwise it runs Module.LoadData under a wait status and then refreshes the titles. The
 * ribbon tab is only attached to the form on the first Loaded, and closing the form asks the
 * module to update its synthesis settings.
 */
using System;




using System.Text;

using System.Windows;

using System.Windows.Controls;




using System.Windows.Media;




using Lanlavik.Progiciel.Windows;

using Lanlavik.Windows;

using Lanlavik.Windows.Data;

using Lanlavik.Windows.Input;


using Lanlavik.ComponentModel;

using Lanlavik.PV.Core.Parcels.Plot.Synthesis;

using Lanlavik.PV.Core.BusinessFilter;

using Lanlavik.PV.Core.Settings;


using Lanlavik.PV.Common.Parcels.Plot;

using Lanlavik.Rights;

using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Data;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Settings;



namespace Lanlavik.PV.Core.Parcels.Plot

{
    /// <summary>

    /// Logique d'interaction pour PlotSynthesisForm.xaml

    /// </summary>

    public partial class PlotSynthesisForm : UIForm

    {

        #region Fields

        /// <summary>
        /// Business filter module handed to the synthesis module; it is only referenced here during
        /// InitializeModule.
        /// </summary>
        private PlotBusinessFilterModule _filterModule;
        private IPVModule _internalPVModule;
        /// <summary>
        /// True only while the business filter dialog is shown, so that filter-change events raised
        /// meanwhile do not reload data; the reload happens once the dialog is accepted.
        /// </summary>
        private bool _isBusinessFilterModalOpened = false;

        private ToolBarUIControlAction _defaultFilterSettingsToolBarUiControlAction;
        private DefaultFilterSettingsControl _defaultFilterSettingsControl;
        /// <summary>
        /// Result of the last LoadData run through ApplyFilterOnData.
        /// </summary>
        private bool _loadDataSucess = false;
        private BusinessFilterForm _businessFilterForm;
        private ToolBarToggleSplitButtonAction _businessFilter;
        private ToolBarTabAction _tabInRuban;
        private ToolBarContextualTabGroupAction _internalContextualTabGroupSource;
        /// <summary>
        /// Guards the one-time setup in PlotSynthesisForm_Loaded, since a WPF Loaded event can be
        /// raised more than once.
        /// </summary>
        private bool _alreadyLoaded;
        private ToolBarMenuItemAction _businessFilterApply;

        #endregion

        #region Properties

        /// <summary>
        /// Same object as Module, assigned by the Module setter; the form reaches
        /// DefaultFilterModule, DefaultFilter and BusinessFilterModule through it.
        /// </summary>
        public IPVModule InternalPVModule
        {
            get { return _internalPVModule; }
            set { _internalPVModule = value; }
        }

        /// <summary>
        /// Must run after InitializeComponent, because PlotChartsUserControl comes from the XAML.
        /// Both chart controls get the same module instance, so they read the same filtered data.
        /// </summary>
        private void InitializeModule()
        {
            _filterModule = new PlotBusinessFilterModule(new InputDefaultFilterSettingsModule(null));
            Module = new PlotSynthesisModule(_filterModule);
            this.PlotChartsUserControl.OperationCharts.Module = this.Module;
            this.PlotChartsUserControl.HarvestCharts.Module = this.Module;
        }

        /// <summary>
        /// Le module associé à la Form.
        /// </summary>
        public PlotSynthesisModule Module
        {
            get { return (PlotSynthesisModule)this.InternalModule; }
            // Writes both InternalPVModule and InternalModule so the two views never point at
            // different modules; the getter casts InternalModule back.
            set
            {
                this.InternalPVModule = value;
                this.InternalModule = value;
            }
        }

        /// <summary>
        /// Formulaire de filtre métier associé au Formulaire.
        /// </summary>
        protected BusinessFilterForm BusinessFilterForm
        {
            get
            {
                return _businessFilterForm;
            }
            set
            {
                _businessFilterForm = value;
            }
        }

        #endregion  


        #region Constructors

        /// <summary>
        /// The order matters: InitializeModule has to come before the subscriptions, because
        /// InternalPVModule is only set by the Module setter and the filter-changed subscription
        /// dereferences it.
        /// </summary>
        public PlotSynthesisForm()
        {
            InitializeComponent();

            //Initialise le ruban du formulaire.
            this.InitializeRuban();
            //Initialise le module
            this.InitializeModule();

            this.PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(PlotSynthesisForm_PrepareParamChanged);
            this.Loaded += new RoutedEventHandler(PlotSynthesisForm_Loaded);
            this.InternalPVModule.DefaultFilterModule.FilterChangedExecuted += DefaultFilterModule_FilterChangedExecuted;
            this.Closed += PlotSynthesisForm_Closed;
        }

        /// <summary>
        /// A PlotFilter parameter replaces the current default filter settings. Any open edit on
        /// the current item is closed before the entity is swapped. Caches are initialised for the
        /// new entity, it is copied to DefaultFilter and to Module.PlotFilter when one exists, and
        /// then the data is reloaded. Any other parameter calls Module.LoadData directly, without
        /// the wait status, the title refresh or the modal guard.
        /// </summary>
        private void PlotSynthesisForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            if (e.Param is PlotFilter plotFilter)
            {
                DefaultFilterSettings defaultFilterSettings = plotFilter.DefaultFilterSettings;
                if (this.InternalPVModule.DefaultFilterModule.CurrentItem.IsEditing)
                {
                    this.InternalPVModule.DefaultFilterModule.CurrentItem.EndEdit();
                }
                this.InternalPVModule.DefaultFilterModule.CurrentEntity = defaultFilterSettings;
                this.InternalPVModule.DefaultFilterModule.InitCaches(this.InternalPVModule.DefaultFilterModule.CurrentEntity);
                this.InternalPVModule.DefaultFilter = defaultFilterSettings;

                if (Module.PlotFilter != null)
                {
                    Module.PlotFilter.DefaultFilterSettings = defaultFilterSettings;
                }

                this.ApplyFilterOnData();
            }
            else
            {
                this.Module.LoadData();
            }
        }

        /// <summary>
        /// Lets the module update its synthesis settings when the form is closed.
        /// </summary>
        private void PlotSynthesisForm_Closed(object sender, EventArgs e)
        {
            Module.UpdatePlotSynthesisSettings();
        }

        private void DefaultFilterModule_FilterChangedExecuted(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // Queues the reload on the dispatcher at Loaded priority instead of running it inside
            // the event, so the handler returns at once.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                ApplyFilterOnData();

            }), System.Windows.Threading.DispatcherPriority.Loaded, null);
        }
        #endregion

        #region Private Implementation

        /// <summary>
        /// Initialise l'onglet en dur du Ruban
        /// Création des Groupes : Filter, Refresh
        /// </summary>
        private void InitializeRuban()
        {
            // Builds the contextual tab with a filter group and a refresh group. It is not shown
            // yet, because PlotSynthesisForm_Loaded assigns it to ContextualTabGroupSource.
            _internalContextualTabGroupSource = new ToolBarContextualTabGroupAction();
            _tabInRuban = new ToolBarTabAction { Name = "xContextualBar" };
            _defaultFilterSettingsToolBarUiControlAction = new ToolBarUIControlAction
            {
                Name = "xDefaultFilterSettingsTBUICAction"
            };
            // The TextBlock added to the filter control receives the form's DataContext on first
            // load.
            this._defaultFilterSettingsControl = new DefaultFilterSettingsControl
            {
                Name = "xDefaultFilter",
                FarmsGroupOverrideRightType = RightType.NoRight,
                DefaultFilterSettingsAddableControl = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            };

            this._defaultFilterSettingsToolBarUiControlAction.Control = this._defaultFilterSettingsControl;

            // Split button that groups the apply and clear items of the business filter, and
            // starts checked.
            this._businessFilter = new ToolBarToggleSplitButtonAction
            {
                Name = "xBusinessFilter",
                Header = ApplicationResources.Instance.GetString("Common.Common.BusinessFilter"),
                Icon = ((ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeFiltre")),
                IsChecked = true
            };

            // Only the apply item starts checked; the clear item is created unchecked below.
            this._businessFilterApply = CreateButton("xBusinessFilterApply", "Common.Common.Filter", "IconeFiltre", this.ApplyBusinessFilterFormCommand, true);
            this._businessFilter.Controls.Add(this._businessFilterApply);
            this._businessFilter.Controls.Add(CreateButton("xBusinessFilterClear", "Common.Common.ClearFilter", "IconeAnnulerFiltre", this.ClearBusinessFilterFormCommand, false));


            var filterGroup = new ToolBarGroupAction();
            filterGroup.Controls.Add(this._defaultFilterSettingsToolBarUiControlAction);
            filterGroup.Header = ApplicationResources.Instance.GetString("Common.Common.Filter");
            filterGroup.Icon = Progiciel.Windows.Application.Current.FindResource("IconeFiltre");
            filterGroup.Controls.Add(this._businessFilter);
            _tabInRuban.Groups.Add(filterGroup);

            var groupeRefresh = new ToolBarGroupAction
            {
                Name = "xGroupeRefresh"
            };
            // Reading RefreshCommand here builds the lazy command. That works before
            // InitializeModule because the module is only used when the command executes.
            var refresh = new ToolBarButtonAction
            {
                Name = "xRefresh",
                Icon = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeRafraichir"),
                Header = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.Refresh"),
                Command = this.RefreshCommand
            };
            groupeRefresh.Controls.Add(refresh);

            _tabInRuban.Groups.Add(groupeRefresh);

            _internalContextualTabGroupSource.Tabs.Add(_tabInRuban);

        }

        /// <summary>
        /// Handles the Loaded event of the PlotSynthesisForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void PlotSynthesisForm_Loaded(object sender, RoutedEventArgs e)
        {

            // Wires data contexts and the ribbon only on the first load. The filter settings
            // control is bound to Module.DefaultFilterModule, so it edits the same filter that the
            // reloads use.
            if (!this._alreadyLoaded)
            {
                if (this._defaultFilterSettingsControl.DefaultFilterSettingsAddableControl != null)
                {

                    this._defaultFilterSettingsControl.DefaultFilterSettingsAddableControl.DataContext = DataContext;
                }

                this._defaultFilterSettingsToolBarUiControlAction.Control.DataContext = Module.DefaultFilterModule;

                this.UpdateHarvestYearDisplayed();

                this.ContextualTabGroupSource = this._internalContextualTabGroupSource;

                // The effective tab group is created only after ContextualTabGroupSource has been
                // assigned just above.
                this.EffectiveContextualTabGroup = this.CreateContextualTabGroupSource();
                this.UpdateContextMenuBinding();

            }
            this._alreadyLoaded = true;
        }

        /// <summary>
        /// Builds a ribbon menu item whose header comes from a resource key and whose icon is
        /// looked up as an application resource.
        /// </summary>
        private static ToolBarMenuItemAction CreateButton(string name, string resource, string icone, DelegateCommand command, bool isChecked)
        {
            return new ToolBarMenuItemAction
            {
                Name = name,
                Header = ApplicationResources.Instance.GetString(resource),
                Icon = (ImageSource)Progiciel.Windows.Application.Current.FindResource(icone),
                Command = command,
                IsChecked = isChecked,
            };
        }

        /// <summary>
        /// The commands are created lazily on first access and then cached, so every later read
        /// returns the same instance.
        /// </summary>
        DelegateCommand _refreshCommand;
        public DelegateCommand RefreshCommand
        {
            get
            {
                if (_refreshCommand == null)
                {
                    _refreshCommand = new DelegateCommand("RefreshCommand", typeof(PlotSynthesisForm), new Action<object>(RefreshCommand_Execute));
                }
                return _refreshCommand;
            }
        }

        void RefreshCommand_Execute(object parameter)
        {
            ApplyFilterOnData();
        }

        DelegateCommand _applyBusinessFilterFormCommand;
        public DelegateCommand ApplyBusinessFilterFormCommand
        {
            get
            {
                if (_applyBusinessFilterFormCommand == null)
                {
                    _applyBusinessFilterFormCommand = new DelegateCommand("ApplyBusinessFilterFormCommand", typeof(PlotSynthesisForm), new Action<object>(ApplyBusinessFilterFormCommand_Execute));
                }
                return _applyBusinessFilterFormCommand;
            }
        }

        /// <summary>
        /// Opens the business filter dialog, creating it on first use, after taking a deep copy of
        /// the default filter entity being edited. OK reloads the data. Any other result cancels a
        /// pending edit on the business filter's settings module and puts back the copy if the
        /// filter differs from it. The flag is cleared in both branches before ApplyFilterOnData,
        /// which would otherwise return without loading.
        /// </summary>
        void ApplyBusinessFilterFormCommand_Execute(object parameter)
        {

            this.InitBusinessFilterForm();

            var copy = this.Module.DefaultFilterModule.CurrentItem.UpdatingEntity.DeepCopy();
            _isBusinessFilterModalOpened = true;
            if (this.BusinessFilterForm.ShowDialog() == DialogResult.OK)
            {
                _isBusinessFilterModalOpened = false;
                this.ApplyFilterOnData();
            }
            else
            {
                _isBusinessFilterModalOpened = false;

                if (this.InternalPVModule.BusinessFilterModule.DefaultFilterSettingsModule.CurrentItem.IsEditing)
                {
                    ((OwnedEditableObjectBase)this.InternalPVModule.BusinessFilterModule.DefaultFilterSettingsModule).CancelEdit();
                }
                if (!this.Module.DefaultFilter.Equals(copy))
                {
                    this.Module.DefaultFilter = copy;
                }
                this.Module.DefaultFilterModule.EndEdit();
            }
        }


        DelegateCommand _clearBusinessFilterFormCommand;
        public DelegateCommand ClearBusinessFilterFormCommand
        {
            get
            {
                if (_clearBusinessFilterFormCommand == null)
                {
                    _clearBusinessFilterFormCommand = new DelegateCommand("ClearBusinessFilterFormCommandCommand", typeof(PlotSynthesisForm), new Action<object>(ClearBusinessFilterFormCommand_Execute));
                }
                return _clearBusinessFilterFormCommand;
            }
        }

        /// <summary>
        /// Clears the business filter and reloads at once, without opening the dialog.
        /// </summary>
        void ClearBusinessFilterFormCommand_Execute(object parameter)
        {
            this.Module.BusinessFilterModule.ClearFilter();
            this.ApplyFilterOnData();
        }

        /// <summary>
        /// Creates the dialog only once and reuses it on later calls. Farms and harvest year get
        /// Full rights, and the save-filter button is hidden.
        /// </summary>
        private void InitBusinessFilterForm()
        {

            if (BusinessFilterForm == null)
            {
                this.BusinessFilterForm = GetBusinessFilterForm();

                this.BusinessFilterForm.AdditionalBusinessFilter = new PlotAdditionalBusinessFilter();
                this.BusinessFilterForm.SaveableBusinessFilter = new PlotSaveableBusinessFilter();

                BusinessFilterForm.FarmsOverrideRightType = RightType.Full;
                BusinessFilterForm.HarvestYearOverrideRightType = RightType.Full;
                BusinessFilterForm.HideSaveFilterButton();
            }
        }

        /// <summary>
        /// Renvoi l'instance du Formulaire de filtre métier
        /// </summary>
        private BusinessFilterForm GetBusinessFilterForm()
        {
            return new BusinessFilterForm(Module.BusinessFilterModule);
        }

        /// <summary>
        /// Applique le filtre
        /// </summary>
        bool ApplyFilterOnData()
        {
            if (_isBusinessFilterModalOpened)
            {
                return true;
            }

            try
            {
                Wait.EnableWaitStatus();
                _loadDataSucess = this.LoadData();
            }
            finally
            {
                Wait.DisableWaitStatus();
            }

            this.UpdateHarvestYearDisplayed();
            return _loadDataSucess;
        }

        public bool LoadData()
        {
            return this.Module.LoadData();
        }

        private void UpdateHarvestYearDisplayed()
        {
            // Looks up the harvest year of the current default filter item. The form title also
            // becomes the tab header. The donut title is formatted with the year's YearId, or with
            // 0 when the lookup returns null.
            LookupHarvestYear year = InternalModule.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.Module.DefaultFilterModule.CurrentItem.HarvestYearId);
            this.Title = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.FormTitle");
            _tabInRuban.Header = Title;
            Module.CropDistributionDonutTitle = ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.CropDistributionDonutTitle", year == null ? 0 : year.YearId);
        }

        #endregion
    }
}
