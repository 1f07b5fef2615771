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
        /// <summary>No settings kind (the spreading units' surfaces computed without the SPE tool's own zones).</summary>
        Without = 0,
        // The spreading screens' names: the SPE tool's settings, which its plots are computed with (SPE, Plot,
        // ProductApplication), and the spreading plan's, which the spreading units are computed with (SpreadingPlan,
        // Selectable, SpreadingUnit).
        SPE = SpeSettings,
        Plot = SpeSettings,
        ProductApplication = SpeSettings,
        SpreadingPlan = SpreadingPlanSettings,
        Selectable = SpreadingPlanSettings,
        SpreadingUnit = SpreadingPlanSettings,
        // The plot screen's names: the master settings of a farm's spreading plans, and the concrete ones chosen for a plan
        // (numbers past the others).
        Master = 4,
        Concrete = 5
    }
}
