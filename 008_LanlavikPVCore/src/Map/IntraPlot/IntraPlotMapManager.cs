using System;
using System.ComponentModel;
using System.Globalization;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Map.IntraPlot
{
    /// <summary>
    /// The intra-plot data the plot screen's intra-plot tab shows on its small map: the geometry of the current plot, for
    /// the intra-plot data source chosen on it, with its surface in the plot surface unit (the tab redraws on a change of
    /// <see cref="Current"/>).
    /// </summary>
    public class IntraPlotMapManager : INotifyPropertyChanged
    {
        private IntraPlotOnPlot _current;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The unit the surfaces are given in (its conversion from the map's square metres).
        /// </summary>
        public LookupUnit SurfaceLookupUnit { get; set; }

        /// <summary>
        /// The format of the surfaces (their number of decimals).
        /// </summary>
        public string SurfaceFormat { get; set; }

        /// <summary>
        /// The intra-plot data shown (null: nothing shown).
        /// </summary>
        public IntraPlotOnPlot Current
        {
            get { return _current; }
            private set
            {
                _current = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Current)));
            }
        }

        /// <summary>
        /// Shows the plot of that geometry for that intra-plot data source; nothing is shown without a geometry and a data
        /// source.
        /// </summary>
        public void Set(GeometryBase plotGeometry, Guid intraPlotDataSourceId)
        {
            if (plotGeometry == null && intraPlotDataSourceId == Guid.Empty)
            {
                Current = null;
                return;
            }

            double area = plotGeometry?.Area() ?? 0d;
            if (SurfaceLookupUnit != null && SurfaceLookupUnit.Conversion != 0)
            {
                area = area / (double)SurfaceLookupUnit.Conversion;
            }

            Current = new IntraPlotOnPlot
            {
                PlotGeometry = plotGeometry,
                AreaOnPlot = area,
                TextSummary = plotGeometry == null ? null : string.Format(CultureInfo.CurrentCulture, "{0} {1}", area.ToString(SurfaceFormat, CultureInfo.CurrentCulture), SurfaceLookupUnit?.Symbol).TrimEnd()
            };
        }
    }
}
