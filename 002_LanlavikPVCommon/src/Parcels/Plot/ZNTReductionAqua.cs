namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>ZNT reduction of a plot next to water (PV_System.ZNTReduction).</summary>
    public enum ZNTReductionAqua
    {
        None,
        NotSpecified,
        TravailNormal
    }
}
