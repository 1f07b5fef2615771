namespace Lanlavik.PV.Core.Parcels.Plot.Cuaderno
{
    using System;

    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Parcels.Plot;

    /// <summary>
    /// Plot rules about cuaderno.
    /// </summary>
    public static class CuadernoPlotRule
    {
        /// <summary>
        /// Determines whether [is siex identifier possible] [the specified plot].
        /// </summary>
        /// <param name="plot">The plot.</param>
        /// <returns>True if we can generate a siexId for this plot, else false</returns>
        public static bool IsSiexIdPossible(Plot plot)
        {
            // Both a non-empty plot id and a strictly positive activity detail id are required; a
            // null plot, a null cuaderno plot or a detail id of zero or less gives false.
            return !GuidHelper.IsNullOrEmpty(plot?.Id) && plot?.CuadernoPlot?.AgriculturalActivityDetailId > 0;
        }

        /// <summary>
        /// Applies the siex identifier test.
        /// </summary>
        /// <param name="plots">The plots.</param>
        public static void ApplySiexIdTest(PlotCollection plots)
        {
            // A null collection is ignored rather than raising.
            if (plots != null)
            {
                foreach (Plot plot in plots)
                {
                    if (IsSiexIdPossible(plot) && plot.PlotDescription != null)
                    {
                        // The generated id is derived from both the plot id and the activity
                        // detail id, and is stored as text in the description comment.
                        long plotId = IdGenerator.Convert(plot.Id, plot.CuadernoPlot.AgriculturalActivityDetailId);
                        plot.PlotDescription.Comment = plotId.ToString();
                    }
                    else if (plot?.PlotDescription != null)
                    {
                        plot.PlotDescription.Comment = null;
                    }
                }
            }
        }
    }
}
