namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>What changed on one plot during an update: its new crop cycle when that was recomputed.</summary>
    public class PlotChange
    {
        public CropCycle CropCycle { get; set; }
    }
}
