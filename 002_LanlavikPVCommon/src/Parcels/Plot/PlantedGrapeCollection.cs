using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The planted grapes (vine commitments) of a plot.</summary>
    public class PlantedGrapeCollection : List<PlantedGrape>
    {
    }
}
