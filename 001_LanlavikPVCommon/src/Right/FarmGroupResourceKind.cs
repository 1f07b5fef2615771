namespace Lanlavik.PV.Common.Right
{
    /// <summary>What the farm group level stands for in the screens (farm group, company or farm).</summary>
    public enum FarmGroupResourceKind
    {
        FarmGroup = 0,
        Company = 1,
        Farm = 2
    }
}
