using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>Yields of crops by harvest year.</summary>
    public class CropYieldCollection : List<CropYield>
    {
    }
}
