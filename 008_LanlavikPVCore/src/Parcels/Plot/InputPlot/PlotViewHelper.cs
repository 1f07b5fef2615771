namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Parcels.Plot;

    /// <summary>
    /// Plot view helper
    /// </summary>
    public static class PlotViewHelper
    {
        /// <summary>
        /// Check plot area
        /// </summary>
        /// <param name="plot">plot to check</param>
        /// <returns>Business Result</returns>
        public static BusinessResult CheckPlotSurface(PlotView plot)
        {
            BusinessResult result = new BusinessResult();

            // The surface must have a value here. It is rounded to 10 decimals first, so a tiny
            // positive leftover such as 0.00000000001 counts as zero and is reported as missing.
            if (Lanlavik.Math.Round(default(Lanlavik.Math.RoundKind), plot.PlotSurfaces.Surface.Value, 10) <= 0)
            {
                // Plots with tree surface get the trace-surface message; all other plot kinds get
                // the plot-surface message.
                if (plot.PlotCrop.PVPlotKind == PVPlotKinds.WITH_TREE_SURFACE)
                {
                    // Both the converted and the rounded surface fields get the error, so either
                    // input shows it.
                    result.AddError(() => plot.PlotSurfaces.ConvertedSurface, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.TraceSurfaceRequired");
                    result.AddError(() => plot.PlotSurfaces.ConvertedRoundedSurface, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.TraceSurfaceRequired");
                }
                else
                {
                    result.AddError(() => plot.PlotSurfaces.ConvertedSurface, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.PlotSurfaceRequired");
                    result.AddError(() => plot.PlotSurfaces.ConvertedRoundedSurface, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.PlotSurfaceRequired");
                }
            }

            return result;
        }

        /// <summary>
        /// Detect whether plowing has changed after a new farming practice is set on the provided plot.
        /// </summary>
        /// <param name="oldIsPlowing">Initial plowing value of the provided plot.</param>
        /// <param name="newFarmingPractice">The new farming practice value of the provided plot.</param>
        /// <returns>True if plowing of plot was changed according to the new farming practice, False otherwise.</returns>
        public static bool? GetChangedPlowingFromFarmingPractice(bool? oldIsPlowing, FarmingPractice? newFarmingPractice)
        {
            // Null means the plowing state did not change.
            bool? changedPlowing = null;
            if (oldIsPlowing == null)
            {
                // With no known old value, the result is never null: true only for a Plowing
                // practice, false for any other practice or none.
                changedPlowing = newFarmingPractice.HasValue && newFarmingPractice.Value.Equals(FarmingPractice.Plowing);
            }
            else if (newFarmingPractice == null)
            {
                // A cleared practice counts as a change only when the plot was plowing.
                if (oldIsPlowing.Value)
                {
                    changedPlowing = false;
                }
            }
            else
            {
                if (newFarmingPractice.Value.Equals(FarmingPractice.Plowing))
                {
                    // Example: old false with Plowing gives true, but old true with Plowing gives
                    // null.
                    if (!oldIsPlowing.Value)
                    {
                        changedPlowing = true;
                    }
                }
                else
                {
                    if (oldIsPlowing.Value)
                    {
                        changedPlowing = false;
                    }
                }
            }

            return changedPlowing;
        }
    }
}
