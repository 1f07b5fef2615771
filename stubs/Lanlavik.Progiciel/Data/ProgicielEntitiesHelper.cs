// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.ProgicielEntitiesHelper: the ids of the system kinds of the entities.
namespace Lanlavik.Progiciel.Data
{
    public static class ProgicielEntitiesHelper
    {
        /// <summary>The system kinds of the PV entities.</summary>
        public static class SystemKindsPV
        {
            /// <summary>
            /// Kinds of plot as PV.Plot.PVPlotKindId stores them: MainPlot is the main plot (1); Treatment is the kind
            /// the plot rules leave out of their checks, the trace (16).
            /// </summary>
            public enum PlotKind
            {
                MainPlot = 1,
                Treatment = 16
            }
        }
    }
}
