namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Destination of the seed a plot produces, as its PAC data declares it.</summary>
    public enum SeedDestination
    {
        None = 0,
        NotDestinedForMarketing = 1
    }
}
