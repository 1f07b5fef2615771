namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The TFIs of the crops for the current harvest year and the previous one.</summary>
    public class CropTFIBase
    {
        public CropTFICollection Current { get; set; }

        public CropTFICollection Previous { get; set; }
    }
}
