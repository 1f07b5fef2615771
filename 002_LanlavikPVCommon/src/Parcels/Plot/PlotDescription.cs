namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Description of a plot.</summary>
    public class PlotDescription
    {
        public string Comment { get; set; }
    }
}
