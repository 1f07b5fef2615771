namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>What loading the average livestocks gives: the livestocks and whether some already existed.</summary>
    public class LoadAverageLivestockResult
    {
        public AverageLivestockCollection AverageLivestocks { get; set; }

        public bool HasExistingAverageLivestock { get; set; }
    }
}
