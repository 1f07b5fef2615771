using System;

namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>The levels of information a filter loads.</summary>
    [Flags]
    public enum FilterInfoLevels
    {
        None = 0,
        Sync = 1,
        All = Sync
    }
}
