namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>Where a harvest comes from: entered by hand or from a referential.</summary>
    public enum HarvestOriginKind
    {
        Manual = 0
    }
}
