namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the spreading surface kinds (SPE, ZNT) a plot lookup offers, by those the user manages.</summary>
    public class LookupPlotSurfaceKindFilter
    {
        public bool IsSPEManaged { get; set; }

        public bool IsSPEManureManaged { get; set; }

        public bool IsSPELiquidManureManaged { get; set; }

        public bool IsSPEOtherManaged { get; set; }

        public bool IsZNTManaged { get; set; }
    }
}
