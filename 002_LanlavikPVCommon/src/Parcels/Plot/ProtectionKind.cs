namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Kinds of protection of a plot (PV.ProtectionKind ids; the list table is not in the first commit).</summary>
    public enum ProtectionKind
    {
    }
}
