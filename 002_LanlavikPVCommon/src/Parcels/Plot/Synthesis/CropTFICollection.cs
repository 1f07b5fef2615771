using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The TFIs of the crops of the plot synthesis.</summary>
    public class CropTFICollection : List<CropTFI>
    {
        public CropTFICollection()
        {
        }

        public CropTFICollection(IEnumerable<CropTFI> items)
            : base(items)
        {
        }
    }
}
