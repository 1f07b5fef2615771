namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>ZNT reduction of a plot next to residents (PV_System.ZNTReduction).</summary>
    public enum ZNTReductionResident
    {
        None,
        NotSpecified,
        TravailNormal
    }
}
