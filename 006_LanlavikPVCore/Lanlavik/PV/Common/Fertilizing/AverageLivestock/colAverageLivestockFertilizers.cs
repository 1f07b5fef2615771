namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>The fertilizers of an average livestock, under the name the rule tests give them.</summary>
    public class colAverageLivestockFertilizers : AverageLivestockFertilizerCollection
    {
    }
}
