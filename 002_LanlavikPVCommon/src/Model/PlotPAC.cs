namespace Lanlavik.PV.Common.Model
{
    /// <summary>The CAP declaration of a plot (PV.PlotPAC) as the queries name its columns.</summary>
    public class PlotPAC
    {
        public System.Guid? PACCropId { get; set; }
    }
}
