namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Level at which supplies of the same name are merged.</summary>
    public enum MergeLevel
    {
        None = 0,
        Farm = 1,
        FarmGroup = 2
    }
}
