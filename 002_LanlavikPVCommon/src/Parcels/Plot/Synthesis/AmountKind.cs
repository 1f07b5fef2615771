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
    }
}
