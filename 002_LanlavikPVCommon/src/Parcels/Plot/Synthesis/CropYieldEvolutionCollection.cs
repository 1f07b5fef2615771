using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The yield evolutions of the crops of the plot synthesis, one a crop.</summary>
    public class CropYieldEvolutionCollection : List<CropYieldEvolution>
    {
    }
}
