/*
 * A named List of PlotCadastralPlot with no added behaviour; the second constructor copies the
 * given collection and throws when it is null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The cadastral plots of a plot.</summary>
    public class PlotCadastralPlotCollection : List<PlotCadastralPlot>
    {
        public PlotCadastralPlotCollection()
        {
        }

        public PlotCadastralPlotCollection(IEnumerable<PlotCadastralPlot> collection) : base(collection)
        {
        }
    }
}
