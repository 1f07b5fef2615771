namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>How a plot is advised (PV.AdviceMode ids; the list table is not in the first commit).</summary>
    public enum AdviceModeKind
    {
    }
}
