// Stand-in for the Visifire chart library's class Visifire.Charts.DataSeries (assembly WPFVisifire.Charts, not served by
// NuGet): a series of a chart, its data points; a WPF control, so a page names it and a screen handles the clicks on it.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Visifire.Charts
{
    public class DataSeries : Control
    {
        /// <summary>The points of the series.</summary>
        public Collection<DataPoint> DataPoints { get; } = new Collection<DataPoint>();
    }
}
