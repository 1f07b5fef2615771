namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>How the amounts of the plot synthesis are given (column AmountKindId of PV.PlotSynthesisSettings).</summary>
    public enum AmountKind
    {
        Undefined = 0,
        Standard = 1,
        PerExploitation = 2,
        PerPlotSurface = 3,
        PerYieldUnit = 4,
        TotalAmount = 5,
        PerUnit = 6,
        PerSurface = 7,
        Global = 8,
        YieldUnit = 9,
        PlotSurfaceUnit = 10,

        // The plot graph's names: the amounts by surface unit (divided by the plot's area) or by quintal (by its yield),
        // and, when the synthesis settings cannot be read, the amounts as they are (the farm's).
        AmountByUnit = PerPlotSurface,
        AmountByQuintal = PerYieldUnit,
        Forecasted = PerExploitation,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Plot = 11,
        ThousandFoot = 12,
        Total = 13,
        Yield = 14,
        None = Undefined,
        TotalPerHa = 15,
        TotalHarvestedPerHa = 16,
        MaterialTotalCostPerHa = 17,
        EnergyPu = 18,
        Fuel = 19,
        WaterPu = 20,
        // The action cost graph's names of the helper's kinds (ActionCostHelper): the costs by surface unit (per hectare
        // where the unit is the hectare) and by thousand real vine feet.
        PerSurfaceUnit = Plot,
        PerHectare = Plot,
        PerThousandRealFeet = ThousandFoot
    }
}
