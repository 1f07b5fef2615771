namespace Lanlavik.PV.Engine.Enums
{
    /// <summary>Kind of a PV.Plot row (PVPlotKindId); a plot of the farm's parcel plan is kind 1.</summary>
    public enum PVPlotKind
    {
        Plot = 1,
        Inside = Plot
    }
}
