namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>How the operations of the synthesis are grouped (column OperationGroupingKindId of PV.PlotSynthesisSettings).</summary>
    public enum OperationGroupingKind
    {
        OperationKind = 0,
        Crop = 1,
        Variety = 2,
    }
}
