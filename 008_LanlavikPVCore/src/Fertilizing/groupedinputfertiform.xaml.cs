using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Fenetre qui permet de gérer les apports Ferti en masse pour plusieurs parcelles
    /// </summary>
    public partial class GroupedInputFertiForm : Lanlavik.Progiciel.Windows.UIForm
    {
        #region Private Methods

        /// <summary>
        /// Initialization du UIModule
        /// </summary>
        private void InitializeModule()
        {
            Module = new InputFertiModule();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Get or set <see cref="InputFertiModule"/>
        /// </summary>
        public new InputFertiModule Module
        {
            get
            {
                return (InputFertiModule)InternalModule;
            }

            set
            {
                InternalModule = value;
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Instanciation de la fenêtre <see cref="GroupedInputFertiForm"/>
        /// </summary>
        /// <param name="fertiPlots">La liste des <see cref="FertiPlot"/> </param>
        /// <param name="advice">Advice</param>
        /// <param name="filterModule">Le module de filtre <see cref="IBusinessFilterModule"/></param>
        /// <param name="plotUnit">L'unité de la Surface</param>

        public GroupedInputFertiForm(FertiPlotCollection fertiPlots, Lanlavik.PV.Common.Advice.Advice advice, IBusinessFilterModule filterModule, LookupUnit plotUnit)
        {
            // The handlers are attached before InitializeComponent, so they also cover the first
            // Loaded event.
            Loaded += FrameworkElement_Loaded;
            Unloaded += FrameworkElement_Unloaded;
            InitializeComponent();

            InitializeModule();
            // Index 1 selects the organic inputs tab.
            Module.CurrentTabControlIndex = 1; //Pour afficher l'onglet des apports organiques

            Module.PlotUnit = plotUnit;

            int nbParcelles = fertiPlots.Count;
            decimal surface = 0;
            foreach (FertiPlot fertiPlot in fertiPlots)
            {
                // Surface.Value throws if any plot has no surface, so every plot passed in must
                // carry one.
                surface += fertiPlot.FertiPlotDescription.Surface.Value;
            }
            // The total surface is formatted with up to two decimals, so 12.5 becomes "12.5" and 3
            // becomes "3".
            Title = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.GroupedInputTitle", nbParcelles, surface.ToString("0.##", CultureInfo.InvariantCulture));

            // The detail control must share this module before the filter module is set and the
            // grouped input is initialised on it.
            xGIFF.Module = Module;
            Module.BusinessFilterModule = filterModule; //Chargement de filtres
            // The plots are deep-copied, so edits made in this window do not change the caller's
            // collection until the module writes them back.
            Module.InitializeGroupedInput(CloneableManager.DeepCopy(fertiPlots), advice);//Initialisation de FertiPlot

        }
        #endregion

        #region Events Handling
        private void FrameworkElement_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Module != null)
            {
                Module.ShowModal -= Module_ShowModal;
            }
        }

        private void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            // ShowModal is subscribed on Loaded and unsubscribed on Unloaded, so a window that is
            // reloaded does not add a second handler.
            if (Module != null)
                Module.ShowModal += Module_ShowModal;
        }
        void Module_ShowModal(object sender, ShowModalEventArgs e)
        {
            // The module reads MessageBoxResult after raising ShowModal, so the answer has to be
            // stored synchronously inside the handler.
            Module.MessageBoxResult = DialogBox.Confirm(e.Message, MessageBoxButton.OKCancel);
        }
        #endregion
    }
}
