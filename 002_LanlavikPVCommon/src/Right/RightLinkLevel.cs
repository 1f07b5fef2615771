namespace Lanlavik.PV.Common.Right
{
    /// <summary>The level a right is attached to (stored as RightsLinkLevelId).</summary>
    public enum RightLinkLevel
    {
        None = 0,
        Domain = 1,
        Company = 2,
        FarmGroup = 3,
        Farm = 4,
        FarmAndThird = 5
    }
}
