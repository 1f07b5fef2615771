/*
 * Hosts a SelectedHarvestModule, which the constructor builds from the given format state and
 * filter settings and reaches through the typed Module property. The LaunchMode dependency
 * property defaults to Print and is read once, on the first Loaded event; only Export changes
 * anything, switching the module to export mode and loading its data. ShowSelectionLookupCommand
 * opens a multi-selection harvest lookup seeded with the module's selected ids. It configures that
 * lookup through an Initialize handler, and if the chosen ids differ afterwards, writes them back
 * to the module and updates its harvests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lanlavik.PV.Core.Printing
{
    using Lanlavik.Data.FormatState;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Export;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Lookups.Internal;
    using Lanlavik.PV.Common.Harvest;
    using Lanlavik.PV.Core.Harvest;
    using System.Reflection;

    /// <summary>
    /// Interaction logic for SelectedHarvestForm.xaml
    /// </summary>
    public partial class SelectedHarvestForm : UIForm
    {
        /// <summary>
        /// <Summary>Explicite Launch mode application for printing or export forms</Summary>
        /// </summary>
        public LaunchMode LaunchMode
        {
            get
            {
                // The value lives in LaunchModeProperty, so it returns Print until a caller or
                // binding sets it.
                return ((LaunchMode)(GetValue(LaunchModeProperty)));
            }
            set
            {
                SetValue(LaunchModeProperty, value);
            }
        }

        /// <summary>
        /// <summary>Register LaunchMode property</summary>
        /// </summary>
        public static readonly DependencyProperty LaunchModeProperty = DependencyProperty.Register("LaunchMode", typeof(LaunchMode), typeof(SelectedHarvestForm), new FrameworkPropertyMetadata(LaunchMode.Print, null));

        /// <summary>
        /// Module as a typed module property used to refresh command
        /// </summary>
        public SelectedHarvestModule Module
        {
            get
            {
                // Casts the base InternalModule, which InitializeModule sets in the constructor,
                // so this is non-null for the form's lifetime.
                return ((SelectedHarvestModule)(InternalModule));
            }
            set
            {
                InternalModule = value;
            }
        }

        private DelegateCommand _showSelectionLookupCommand;

        public DelegateCommand ShowSelectionLookupCommand
        {
            get
            {
                // Created on first access only, so every later read returns the same command
                // instance.
                if (_showSelectionLookupCommand == null)
                {
                    _showSelectionLookupCommand = new DelegateCommand("ShowSelectionLookupCommand", typeof(SelectedHarvestForm), ShowSelectionLookupCommand_Execute);
                }

                return _showSelectionLookupCommand;
            }
        }

        private void ShowSelectionLookupCommand_Execute(
            object parameter)
        {
            this.ShowSelectionLookup();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedHarvestForm"/> class.
        /// </summary>
        /// <param name="mainFormatState">State of the main format.</param>
        /// <param name="defaultFilterSettings"></param>
        public SelectedHarvestForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            this.InitializeModule(mainFormatState, defaultFilterSettings);
            // LaunchMode is read at load time rather than here, because a value assigned after
            // construction, for example in an object initializer, would not yet be visible in the
            // constructor.
            this.Loaded += this.SelectedHarvestForm_Loaded;
        }

        /// <summary>
        /// Selecteds the harvest form_ loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SelectedHarvestForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Print and Web leave the module untouched, so in those modes no data is loaded by
            // this handler.
            switch (LaunchMode)
            {
                case LaunchMode.Export:
                    // Export mode is set before LoadData so the load runs with it already on.
                    this.Module.IsExportMode = true;
                    this.Module.LoadData();
                    break;
                case LaunchMode.Print:
                    break;
                case LaunchMode.Web:
                    break;
            }

            // Unsubscribing makes the switch run once; WPF can raise Loaded again when the form is
            // reattached to a visual tree, which would otherwise reload data.
            this.Loaded -= this.SelectedHarvestForm_Loaded;
        }

        /// <summary>
        /// Initializes the module.
        /// </summary>
        /// <param name="mainFormatState">State of the main format.</param>
        /// <param name="defaultFilterSettings"></param>
        private void InitializeModule(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            this.Module = new SelectedHarvestModule(mainFormatState, defaultFilterSettings);
        }

        /// <summary>
        /// Show harvest lookup
        /// </summary>
        private void ShowSelectionLookup()
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper(this.Module);
            lookupHelper.KindId = "HarvestModalLookupKind";
            lookupHelper.IsMultiSelection = true;
            // Seeds the lookup with the current selection so previously chosen harvests appear
            // already selected.
            lookupHelper.SelectedKeys = this.Module.SelectedIds;

            // Registered on the event entry for this lookupHelper before Show, so the filter
            // parameters are set when the lookup module initializes.
            UILookupModuleBase<LookupHarvestModule, LookupHarvest, LookupHarvestView, Guid, LookupHarvestFilter, LookupHarvestFilterView>.LookupEvents[lookupHelper].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupHarvestFilter>>(this.SelectedHarvestForm_Initialize);

            lookupHelper.Show();

            // SequenceEqual compares order too: a selection of [A, B] returned as [B, A] counts as
            // a change and triggers an update.
            if (!this.Module.SelectedIds.SequenceEqual((List<Guid>)lookupHelper.SelectedKeys))
            {
                this.Module.SelectedIds = (List<Guid>)lookupHelper.SelectedKeys;
                // The result of UpdateSelectedHarvests is passed to CheckBusinessResult rather
                // than being ignored.
                this.Module.CheckBusinessResult(this.Module.UpdateSelectedHarvests());
            }
        }

        /// <summary>
        /// Selecteds the harvest form_ initialize.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs{LookupHarvestFilter}"/> instance containing the event data.</param>
        private void SelectedHarvestForm_Initialize(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<LookupHarvestFilter> e)
        {
            // Uses the modal lookup loading level, shows the filter panel and tags the input as
            // the harvest modal lookup kind.
            e.Params.LoadingLevel = LoadingLevel.ModalLookupLoading;
            e.Params.IsFilterShown = true;
            e.Params.InputKind = Lanlavik.PV.Common.Lookup.InputKinds.HarvestModalLookup;
        }
    }
}
