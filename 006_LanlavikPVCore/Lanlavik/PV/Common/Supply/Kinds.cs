namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Plot kinds the supply loaders join actions by; UndersownPlot is the stored PVPlotKindId of an undersown plot
    /// (PVPlotKinds.PreviousUndersown).</summary>
    public enum Kinds
    {
        None = 0,
        UndersownPlot = 4
    }
}
