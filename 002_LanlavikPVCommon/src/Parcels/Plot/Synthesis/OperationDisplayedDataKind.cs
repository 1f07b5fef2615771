namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The value the operation synthesis shows (column OperationDisplayedDataKindId of PV.PlotSynthesisSettings).</summary>
    public enum OperationDisplayedDataKind
    {
        Time = 0,
        Cost = 1,

        // The screens' names of the time (in hours): the legend, kind and sub-kind views and the module's default.
        Duration = Time,
        AmountKind = Time,
        TimeCost = Time,
    }
}
