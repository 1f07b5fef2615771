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
    }
}
