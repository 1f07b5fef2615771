using System;
using System.Windows.Controls;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Core.Parcels.Plot.TabItemControl;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Logique d'interaction pour InputPlotDetailControl.xaml
    /// </summary>
    public sealed partial class InputPlotDetailControl : UIControl,IDisposable
    {
        #region Fields

        private TabItemControl.IntraPlotTabContent _intraPlotTabContent;
        private bool _disposed;

        #endregion


        #region Properties

        public new InputPlotModule Module { get; set; }

        #endregion


        #region Constructors

        public InputPlotDetailControl()
        {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.InputPlotDetailControl_Loaded);
        }

        ~InputPlotDetailControl()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls a no-op. On the finalizer path (disposing
        /// false), the managed tab content is only dropped, never disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) { return; }
            if (disposing)
            {
                if (_intraPlotTabContent != null)
                {
                    _intraPlotTabContent.Dispose();
                }
            }
            _intraPlotTabContent = null;
            _disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer has nothing left to do after an explicit Dispose.
            GC.SuppressFinalize(this);
        }


        #endregion


        #region Private methods

        private void InputPlotDetailControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // DataContext must be an InputPlotModule or null, otherwise the cast throws. Loaded
            // can fire again when the control is re-added to the tree, and the start tab is chosen
            // again each time.
            this.Module = (InputPlotModule)this.DataContext;
            if (this.Module != null)
            {
                // Hack pour provoquer le rafraichissement du premier onglet
                var index = this.xPlotTabControl.SelectedIndex;
                // Switching to another tab and back raises SelectionChanged for the tab selected
                // at load, so its content gets built. As a side effect, index 9 (the Action tab in
                // XAML order) also gets its content built.
                this.xPlotTabControl.SelectedIndex = 9;
                this.xPlotTabControl.SelectedIndex = index;

                // With no current item, in map mode or on an empty list, the view always opens on
                // Description.
                if (this.Module.CurrentItems.CurrentItem == null && (this.Module.IsMapMode || this.Module.CurrentItems.Count == 0))
                {
                    // dans ce mode les élements doivent être désactivés mais on s'affiche forcément sur l'onlget Description
                    // dans un soucis d'éviter un NPE dans le tab filiation plot (Plot ParentPlotCode est null dans ce cas)
                    this.xPlotTabControl.SelectedIndex = 0;
                }
                else if (this.Module.CurrentItems.CurrentItem != null && this.Module.CurrentItems.CurrentItem.IsTrace)
                {
                    // Trace records always open on Description.
                    this.xPlotTabControl.SelectedIndex = 0;
                }
                else if (this.Module.CurrentItems.CurrentItem != null && (this.Module.CurrentItems.CurrentItem.IsAdding || this.Module.IsMerging)
                    && this.Module.CurrentItems.CurrentItem.PlotCrop != null && (this.Module.CurrentItems.CurrentItem.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.Vineyard ||
                    this.Module.CurrentItems.CurrentItem.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.MixedVine))
                {
                    // en creation / merge / split de parcelle viticole, on s'affiche sur l'onlget Description
                    this.xPlotTabControl.SelectedIndex = 0;
                }
                else if (this.Module.CurrentItems.CurrentItem != null && (this.Module.CurrentItems.CurrentItem.IsAdding || this.Module.IsMerging))
                {
                    // Sur l'onglet Description par défaut dans certains cas la grille du soil est vide, j'ai mis au niveau du plot detail car 
                    // le plot detail est cencé être fermé dans le cas d'un merge raté
                    this.xPlotTabControl.SelectedIndex = 2;
                }
            }
        }

        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) { return; }
            var tabItem = e.AddedItems[0] as ExtendedTabItem;
            if (tabItem == null) { return; }
            // Content is built once, on first display, and reused afterwards.
            if (tabItem.Content == null)
            {
                var tabContent = InputPlotDetailControl.MakeTabItemContent(tabItem.Name);
                // On enregistre le contenu de l'onglet Parcelle Intermédiaire pour sa valeur puisque l'on a besoin de 
                // pouvoir rajouter des éléments dans l'événement SelectionChanged du TabControl se trouvant directement 
                // dans le UserControl
                if (tabContent is IntraPlotTabContent)
                {
                    // Dispose releases only this tab content, so this is the only content kept in
                    // a field.
                    _intraPlotTabContent = (IntraPlotTabContent)tabContent;
                }
                // When MakeTabItemContent returns null, Content stays null and building is retried
                // on every later selection of that tab.
                tabItem.Content = tabContent;
            }

            // Runs on every selection of the Mileos tab, not only when it is first built.
            if (tabItem.Content != null && tabItem.Content is MileosTabContent && this.Module != null)
            {
                this.Module.ComputeMileosTechnician();
            }

        }

        /// <summary>
        /// Cases must match the x:Name values in the XAML. Unlisted names, such as
        /// xPlotSupplementTabItem, get null and stay empty.
        /// </summary>
        private static UIControl MakeTabItemContent(string tabItemName)
        {
            switch (tabItemName)
            {
                case "xHistoryExtendedTabItem": { return new HistoryTabContent(); }
                case "xCropExtendedTabItem": { return new CropTabContent(); }
                case "xDescriptionExtendedTabItem": { return new DescriptionTabContent(); }
                case "xSPEZNTExtendedTabItem": { return new EnvironmentTabContent(); }
                case "xCadastralPlotTabItem": { return new CadastralTabContent(); }
                case "xAdditionalInfoExtendedTabItem": { return new HoldingReferenceTabContent(); }
                case "xActionExtendedTabItem": { return new ActionTabContent(); }
                case "xPACExtendedTabItem": { return new PACTabContent(); }
                case "xPERExtendedTabItem": { return new PERTabContent(); }
                case "xCuadernoDeCampoTabItem": { return new CuadernoDeCampoTabContent(); }
                case "xFarmBookTabItem": { return new FarmBookTabContent(); }
                case "xPlantedGrapeExtendedTabItem": { return new PlantedGrapeTabContent(); }
                case "xIntraPlotTabItem": { return new IntraPlotTabContent(); }
                case "xSoilExtendedTabItem": { return new SoilTabContent(); }
                case "xMileosExtendedTabItem": { return new MileosTabContent(); }
                default: { return null; }
            }
        }


        #endregion
    }
}
