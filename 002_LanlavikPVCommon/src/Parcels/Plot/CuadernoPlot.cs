namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Cuaderno (Spanish field notebook) data of a plot.</summary>
    public class CuadernoPlot
    {
        public int? AgriculturalActivityDetailId { get; set; }
    }
}
