using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Interaction logic for PlotAdditionalBusinessFilter.xaml
    /// </summary>
    public partial class PlotAdditionalBusinessFilter : UIControl
    {
        /// <summary>
        /// Initialize a new instance of <see cref="PlotAdditionalBusinessFilter"/>
        /// </summary>
        public PlotAdditionalBusinessFilter()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(PlotAdditionalBusinessFilter_Loaded);
            this.Unloaded += new RoutedEventHandler(PlotAdditionalBusinessFilter_Unloaded);
        }

        /// <summary>
        /// Binding for Area filter
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Routed Event Args</param>
        private void PlotAdditionalBusinessFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The area filter's data context is bound to the current item's area path only once
            // the control is loaded, so it picks up the surrounding data context.
            DataLinkOperations.SetBinding(this.xAreaFilter, DataContextProperty, new DataLink("CurrentItem.Area"));
        }

        /// <summary>
        /// Unbinding for Area filter
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Routed Event Args</param>
        private void PlotAdditionalBusinessFilter_Unloaded(object sender, RoutedEventArgs e)
        {
            // The binding is cleared on unload so the area filter does not keep tracking the old
            // item while detached. Because loading binds it again, the pair stays balanced across
            // repeated load and unload cycles.
            DataLinkOperations.ClearBinding(this.xAreaFilter, DataContextProperty);
        }
    }
}
