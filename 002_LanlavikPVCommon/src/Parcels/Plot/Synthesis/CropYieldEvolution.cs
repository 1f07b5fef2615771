namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The yields of one crop over the last harvest years.</summary>
    public class CropYieldEvolution
    {
        public CropYieldCollection CropYields { get; set; }
    }
}
