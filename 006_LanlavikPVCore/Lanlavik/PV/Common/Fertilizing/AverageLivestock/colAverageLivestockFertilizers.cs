using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>The fertilizers of an average livestock.</summary>
    public class colAverageLivestockFertilizers : List<AverageLivestockFertilizer>
    {
    }
}
