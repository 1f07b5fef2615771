/*
 * Group-printing WPF form that builds its own presentation module, attaches a default-filter
 * settings sub-module to the filter control and forwards that sub-module's proposed filter changes
 * back to the main module. The constructor runs in a fixed order: the XAML is loaded, the module
 * is created, the filter sub-module is assigned, data is loaded, and only then are the binding and
 * the event subscription made. Two static, lazily built commands expand or collapse every node of
 * the tree view passed as their parameter.
 */
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Printing.Group
{
    /// <summary>
    /// Logique d'interaction pour GrpPrintingForm.xaml
    /// </summary>
    public partial class GrpPrintingForm : UIForm
    {
        #region Propriétés
        private void InitializeModule()
        {
            // The setter stores the module in base.InternalModule, and the typed getter casts it
            // back, so InternalModule must hold a GrpPrintingModule whenever Module is read.
            this.Module = new GrpPrintingModule();
        }

        /// <summary>
        /// Accès au module de présentation en lecture/écriture
        /// </summary>
        public new GrpPrintingModule Module
        {
            get { return (GrpPrintingModule)base.InternalModule; }
            set { base.InternalModule = value; }
        }
        #endregion

        public GrpPrintingForm()
        {
            InitializeComponent();

            // Must run before any line below reads Module, which would otherwise be null.
            InitializeModule();

            DefaultDialogHostButton = DialogHostButton.Cancel;

            Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
            Module.LoadData();

            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            // The filter control's DataContext and this handler both point at the same
            // DefaultFilterModule instance.
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Only the proposed value reaches the module; the sender and the rest of the event
            // args are dropped.
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        #region Commands
        private static DelegateCommand _expandAllNodesCommand;
        /// <summary>
        /// Command pour afficher tous les noeuds enfants (n'importe quelle profondeur)
        /// </summary>
        public static DelegateCommand ExpandAllNodesCommand
        {
            get
            {
                if (_expandAllNodesCommand == null)
                {
                    // Built on first access and kept in a static field, so every form instance
                    // shares one command.
                    _expandAllNodesCommand = new DelegateCommand("ExpandAllNodesCommand", typeof(GrpPrintingForm), ExpandAllNodesCommand_Execute);
                }

                return _expandAllNodesCommand;
            }
        }

        /// <summary>
        /// The command parameter is expected to be the ExtendedTreeView whose nodes are expanded at
        /// every depth.
        /// </summary>
        private static void ExpandAllNodesCommand_Execute(object parameter)
        {
            (parameter as ExtendedTreeView).ExpandAllNodes();
        }

        private static DelegateCommand _collapseAllNodesCommand;
        /// <summary>
        /// Command pour masquer tous les noeuds enfants (n'importe quelle profondeur)
        /// </summary>
        public static DelegateCommand CollapseAllNodesCommand
        {
            get
            {
                if (_collapseAllNodesCommand == null)
                {
                    _collapseAllNodesCommand = new DelegateCommand("CollapseAllNodesCommand", typeof(GrpPrintingForm), CollapseAllNodesCommand_Execute);
                }

                return _collapseAllNodesCommand;
            }
        }

        /// <summary>
        /// The command parameter is expected to be the ExtendedTreeView whose nodes are collapsed
        /// at every depth.
        /// </summary>
        private static void CollapseAllNodesCommand_Execute(object parameter)
        {
            (parameter as ExtendedTreeView).CollapseAllNodes();
        }
        #endregion Commands
    }
}
