namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>Destination of the seed a plot produces, as its PAC data declares it (PV.PlotPAC.SeedDestinationId, null
    /// for None).</summary>
    public enum SeedDestination
    {
        None = 0,
        NotDestinedForMarketing = 1,
        /// <summary>The destination a copied plot takes when its PAC data gives none (number chosen).</summary>
        TenPercent = 2,
        MissingValue = None,
        NotDefined = None
    }
}
