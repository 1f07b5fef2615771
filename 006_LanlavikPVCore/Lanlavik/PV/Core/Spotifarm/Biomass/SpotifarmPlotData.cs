using System;

namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    /// <summary>
    /// What Spotifarm gave for one plot: its winter entry and exit weights, or the error that stands for them.
    /// </summary>
    public class SpotifarmPlotData
    {
        public SpotifarmPlotData(Guid plotId, string name)
        {
            PlotId = plotId;
            Name = name;
        }

        public Guid PlotId { get; }

        public string Name { get; }

        public BiomassWeight WinterEntryWeight { get; private set; }

        public BiomassWeight WinterExitWeight { get; private set; }

        /// <summary>The error of the plot; null when it has none.</summary>
        public BiomassError Error { get; private set; }

        /// <summary>A plot can be updated when it has no error and at least one weight.</summary>
        public bool CanBeUpdated => Error == null && (WinterEntryWeight != null || WinterExitWeight != null);

        /// <summary>Sets the error of the plot (none for a null code).</summary>
        public void SetError(BiomassErrorCode? code)
        {
            Error = code.HasValue ? new BiomassError(code.Value) : null;
        }

        public void SetWinterEntryWeight(BiomassWeight weight)
        {
            WinterEntryWeight = weight;
        }

        public void SetWinterExitWeight(BiomassWeight weight)
        {
            WinterExitWeight = weight;
        }
    }
}
