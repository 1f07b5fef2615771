namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The CAP declaration of a plot (PV.PlotPAC) as the queries name its columns.</summary>
    public class PlotPAC
    {
        public System.Guid? PlotPACId { get; set; }
    }
}
