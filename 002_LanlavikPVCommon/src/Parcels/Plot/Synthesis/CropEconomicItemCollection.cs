using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The crops of the plot synthesis.</summary>
    public class CropEconomicItemCollection : List<CropEconomicItem>
    {
    }
}
