namespace Lanlavik.PV.Common.Right
{
    /// <summary>What a load of rights takes into account, as flags (RightFilter.LoadingLevel).</summary>
    [System.Flags]
    public enum LoadingLevels
    {
        None = 0,
        /// <summary>Only the rights whose ids are given (RightFilter.Ids).</summary>
        WithIds = 1
    }
}
