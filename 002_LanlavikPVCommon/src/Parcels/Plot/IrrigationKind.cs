namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Kinds of irrigation of a plot (PV.IrrigationKind ids; the list table is not in the first commit).</summary>
    public enum IrrigationKind
    {
        /// <summary>Not irrigated.</summary>
        None = 0
    }
}
