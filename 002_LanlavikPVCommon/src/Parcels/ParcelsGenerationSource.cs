namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>What the plots of a new harvest year are generated from (PV.ParcelsGenerationSettings.ParcelsGenerationSourceId).</summary>
    public enum ParcelsGenerationSource
    {
        /// <summary>From the islets.</summary>
        Island = 1,

        /// <summary>From the plots of the source year.</summary>
        PlotUsage = 2,

        /// <summary>The names the smartphone plot generation gives the two sources.</summary>
        IsletsOnly = Island,
        PlotsOnly = PlotUsage
    }
}
