namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The value the operation synthesis shows (column OperationDisplayedDataKindId of PV.PlotSynthesisSettings).</summary>
    public enum OperationDisplayedDataKind
    {
        Time = 0,
        Cost = 1,
    }
}
