using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>The fertilizers of an average livestock (the server's name; the rule tests name it colAverageLivestockFertilizers).</summary>
    public class AverageLivestockFertilizerCollection : List<AverageLivestockFertilizer>
    {
    }
}
