/*
 * Hosts a popup that shows one of four plot graphs (home, fertilisation, cost, profitability) and
 * switches between them with footer radio buttons. The popup's IsOpen is bound into the
 * PopupIsOpen dependency property. Opening the popup fires CommandChanged, which runs InitGraph,
 * and closing it stores the current graph as the host module's GraphManager.DefaultGraph.
 * InitGraph checks rights through HasRightOnGraph and falls back to Home when access is refused.
 * It then has the PlotGraphPopupModule load the chosen graph's data and builds that graph control
 * once, keeping it for later displays. CurrentGraph, a Graph enum member name, is shared by all
 * these steps.
 */
using Lanlavik.PV.Common.Parcels.Plot.Graph;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Controls;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>
    /// Interaction logic for PlotGraphPopupControl.xaml
    /// </summary>
    public partial class PlotGraphPopupControl : UIControl
    {

        #region Fields

        // Propriétée IsOpen du Popup pour pourvoir utiliser le binding sur les graph
        public static readonly DependencyProperty PopupIsOpenProperty = DependencyProperty.Register("PopupIsOpen", typeof(bool), typeof(PlotGraphPopupControl), new PropertyMetadata(false, CommandChanged));

        // Differents controls représentant les graphs
        private PlotGraphHomeControl _homeControl;
        /// <summary>
        /// Each graph control is null until its graph is first shown; InitGraph then creates it
        /// once and reuses it on later switches and openings.
        /// </summary>
        private PlotGraphCostControl _costControl;
        private PlotGraphFertiControl _fertiControl;
        private PlotGraphProfitabilityControl _profitabilityControl;

        //Module
        private PlotGraphPopupModule _module;

        /// <summary>
        /// The graph name is compared with the InitGraph case labels and passed to Enum.Parse on
        /// the Graph enum, so it has to be a member name such as "Cost".
        /// </summary>
        private string _currentGraph;
        #endregion

        #region Crud Module Methods

        public void InitializeModule(Parcels.Plot.InputPlotModule parent)
        {
            this.Module = new PlotGraphPopupModule(parent);
        }

        #endregion

        #region Properties

        public PlotGraphPopupModule Module
        {
            get
            {
                return _module;
            }
            set
            {
                _module = value;
            }
        }

        /// <summary>
        /// Get or set CurrentGraph to display
        /// </summary>
        public string CurrentGraph
        {
            get
            {
                return _currentGraph;
            }
            set
            {
                if (this._currentGraph != value)
                {
                    this._currentGraph = value;
                }
            }
        }

        /// <summary>
        /// Get or Set the Popup IsOpen Property for using Binding on Graph
        /// </summary>
        public bool PopupIsOpen
        {
            get { return (bool)GetValue(PopupIsOpenProperty); }
            set { SetValue(PopupIsOpenProperty, value); }
        }

        #endregion

        #region Constructor
        public PlotGraphPopupControl(Parcels.Plot.InputPlotModule parent)
        {
            // The module is created before the XAML loads because it becomes the DataContext right
            // after. Its constructor reads the parent's current plot, so parent must already have
            // a current item.
            this.InitializeModule(parent);
            InitializeComponent();

            // Bind DataContext to PlotGraphPopupModule.
            this.DataContext = this.Module;

            // Bind PopupIsOpenProperty to xPlotGraphPopup.IsOpen
            Binding binding = new Binding();
            // This binding runs after InitializeComponent because xPlotGraphPopup exists only once
            // the XAML is loaded; every IsOpen change on the popup then reaches PopupIsOpen and
            // its CommandChanged callback.
            binding.Source = xPlotGraphPopup;
            binding.Path = new PropertyPath(Popup.IsOpenProperty);
            this.SetBinding(PopupIsOpenProperty, binding);

            new System.Action<Visifire.Gauges.Gauge>(a => { }).Invoke(new Visifire.Gauges.Gauge());
        }
        #endregion

        #region PlotGraph Init Methods

        /// <summary>
        /// Update the Graph looking at _currentDisplayedGraph
        /// </summary>
        private void InitGraph()
        {
            // Content is cleared first, so a CurrentGraph that matches no case leaves the graph
            // area empty.
            xGraphControl.Content = null;
            // Example: when CurrentGraph is "Profitability" and EcoVisibility is Collapsed,
            // HasRightOnGraph returns false and the graph falls back to Home before the switch
            // runs.
            if (!HasRightOnGraph())
            {
                InitializeDefaultGraph();
            }
            switch (this.CurrentGraph)
            {
                case "Home":
                    // Data is loaded only on the first display of this graph, and the module's
                    // Load methods skip the service call when the data is already present. The
                    // matching radio button is then checked so the footer shows the active graph,
                    // even after a rights fallback or a reopening.
                    if (this._homeControl == null)
                    {
                        this.Module.LoadPlotGraphHome();
                        this._homeControl = new PlotGraphHomeControl();
                    }
                    this.xRBHome.IsChecked = true;
                    this.xGraphControl.Content = this._homeControl;
                    break;
                case "Ferti":
                    if (this._fertiControl == null)
                    {
                        this.Module.LoadPlotGraphFerti();
                        this._fertiControl = new PlotGraphFertiControl();
                    }
                    this.xRBFerti.IsChecked = true;
                    this.xGraphControl.Content = this._fertiControl;
                    break;
                case "Cost":
                    if (this._costControl == null)
                    {
                        this.Module.LoadPlotGraphCost();
                        this._costControl = new PlotGraphCostControl();
                    }
                    this.xRBCost.IsChecked = true;
                    this.xGraphControl.Content = this._costControl;
                    break;
                case "Profitability":
                    if (this._profitabilityControl == null)
                    {
                        this.Module.LoadPlotGraphProfitability();
                        this._profitabilityControl = new PlotGraphProfitabilityControl();
                    }
                    this.xRBProfitability.IsChecked = true;
                    this.xGraphControl.Content = this._profitabilityControl;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Return if User has right to display current graph
        /// </summary>
        /// <returns>true if user has right</returns>
        private bool HasRightOnGraph()
        {
            // Cost and Profitability need EcoVisibility to be Visible and Ferti needs
            // FertiVisibility; Home and any other parsed name are always allowed. Enum.Parse
            // throws if CurrentGraph is not a Graph member name.
            if (((PV.Common.Parcels.Plot.Graph.Graph)Enum.Parse(typeof(PV.Common.Parcels.Plot.Graph.Graph), CurrentGraph)) == PV.Common.Parcels.Plot.Graph.Graph.Cost)
            {
                if (PlotGraphPopupModule.EcoVisibility != Visibility.Visible)
                {
                    return false;
                }
            }
            if (((PV.Common.Parcels.Plot.Graph.Graph)Enum.Parse(typeof(PV.Common.Parcels.Plot.Graph.Graph), CurrentGraph)) == PV.Common.Parcels.Plot.Graph.Graph.Profitability)
            {
                if (PlotGraphPopupModule.EcoVisibility != Visibility.Visible)
                {
                    return false;
                }
            }

            if (((PV.Common.Parcels.Plot.Graph.Graph)Enum.Parse(typeof(PV.Common.Parcels.Plot.Graph.Graph), CurrentGraph)) == PV.Common.Parcels.Plot.Graph.Graph.Ferti)
            {
                if (PlotGraphPopupModule.FertiVisibility != Visibility.Visible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Initialize the First Graph to Display
        /// </summary>
        private void InitializeDefaultGraph()
        {
            // The name comes from EnumHelper.GetResourceId and has to match the "Home" case in
            // InitGraph for the fallback to show a graph.
            CurrentGraph = EnumHelper.GetResourceId(PV.Common.Parcels.Plot.Graph.Graph.Home);
        }
        #endregion

        #region Events

        /// <summary>
        /// Command Changed event that intanciate the IsOpened dependency property
        /// </summary>
        /// <param name="d">d</param>
        /// <param name="e">e</param>
        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This runs on each PopupIsOpen change, which mirrors the popup's IsOpen through the
            // constructor's binding; opening shows a graph and closing records it.
            if (e.OldValue == e.NewValue)
            {
                return;
            }

            // If the popup was closed, keep the current graph as default graph for the next opening
            if (!(bool)e.NewValue)
            {
                (d as PlotGraphPopupControl).Module.HostModule.GraphManager.DefaultGraph = (PV.Common.Parcels.Plot.Graph.Graph)Enum.Parse(typeof(PV.Common.Parcels.Plot.Graph.Graph), (d as PlotGraphPopupControl).CurrentGraph);
            }
            else
            {
                (d as PlotGraphPopupControl).InitGraph();
            }
        }

        /// <summary>
        /// Event to validate the clic on the graph Buttons
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Footer_Button_Click(object sender, RoutedEventArgs e)
        {
            // The clicked RadioButton's Tag carries the graph name, for example "Ferti", which
            // then goes through the same rights check and lazy load as an opening.
            this.CurrentGraph = (sender as RadioButton).Tag.ToString();
            this.InitGraph();
        }
        #endregion
    }
}
