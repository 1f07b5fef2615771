namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Which spreading settings a PV.SPESettings row holds (column SpeSettingsKind).
    /// </summary>
    public enum SPESettingsKind
    {
        /// <summary>Settings of the spreading units (SPE).</summary>
        SpeSettings = 1,
        /// <summary>Settings of the spreading plan.</summary>
        SpreadingPlanSettings = 2,
        /// <summary>Settings of the ZNT tool (the no-treatment zones along the water of the plots a product is spread on).</summary>
        PlotAmendment = 3,
    }
}
