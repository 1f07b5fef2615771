/*
 * Shows PER synthesis data held by a PERSynthesisModule and reloads it whenever the default filter
 * changes. The constructor creates the module, attaches a filter settings module and hooks its
 * events, then does the first load. On Loaded, a filter settings control bound to that same filter
 * module is added once to the toolbar filter group. A changing filter passes its proposed value to
 * the module, and an applied filter queues a fresh LoadData on the dispatcher.
 */
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// Interaction logic for PERSynthesisForm.xaml
    /// </summary>
    public partial class PERSynthesisForm : UIForm
    {
        /// <summary>
        /// Casts the shared InternalModule, so a module of any other type set there makes this
        /// getter throw.
        /// </summary>
        public PERSynthesisModule Module { get { return (PERSynthesisModule)InternalModule; } set { InternalModule = value; } }

        private void InitializeModule()
        {
            Module = new PERSynthesisModule();
        }

        /// <summary>
        /// Stays false until the filter control has been added, so a later Loaded event does not
        /// add it again.
        /// </summary>
        private bool _ribbonInitialized;

        public PERSynthesisForm()
        {
            InitializeComponent();
            // This must run before the filter setup below, because those lines dereference Module.
            InitializeModule();

            // Postage des filtres
            Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
            Module.DefaultFilterModule.FilterChangedExecuted += DefaultFilterModule_FilterChangedExecuted;

            //Chargement des données
            Module.LoadData();
        }

        /// <summary>
        /// A WPF Loaded event can fire more than once, which is why the guard flag is checked here.
        /// </summary>
        private void PERSynthesisForm_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_ribbonInitialized)
            {
                // Add the filter settings button to the tool bar
                InitializeFilterControl();

                _ribbonInitialized = true;
            }
        }

        /// <summary>
        /// Initialise le contrôle pour le filtre par défaut et l'ajout dans le ruban
        /// </summary>
        private void InitializeFilterControl()
        {
            var filterControl = new DefaultFilterSettingsControl()
            {
                Name = "xDefaultFilter",

                FarmsGroupOverrideRightType = RightType.Null,
                FarmsSelectionMode = Lanlavik.Windows.Controls.LookupSelectionMode.Single,

                DataContext = Module.DefaultFilterModule,

                DefaultFilterSettingsAddableControl = new System.Windows.Controls.TextBlock()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    DataContext = this.DataContext
                }
            };

            // When xFilterGroup is null, the null-conditional skips the add, so no filter button
            // appears.
            this.xFilterGroup?.Controls.Add(new ToolBarUIControlAction()
            {
                Name = "xDefaultFilterSettingsTBUICAction",
                Control = filterControl
            });
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        private void DefaultFilterModule_FilterChangedExecuted(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // BeginInvoke queues the reload instead of running it inside the event handler. Loaded
            // priority lets pending layout and render work run first.
            Dispatcher.BeginInvoke(new System.Action(() => Module.LoadData()), DispatcherPriority.Loaded);
        }
    }
}
