namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The kinds of the plots of a SIGPAC (Spanish) parcel as stored (PV.Plot.PVPlotKindId): the trace plots.</summary>
    public enum SIGPACParcelKind
    {
        Trace = PVPlotKinds.Trace
    }
}
