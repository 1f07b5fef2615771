using System;

namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>The levels of information a filter loads.</summary>
    [Flags]
    public enum FilterInfoLevels
    {
        None = 0,
        Sync = 1,
        All = Sync,
        FullLoading = 2,
        Ids = 4,
        IdsAndPKValues = 8,
        FilterInfoIds = 16,
        WithLastEntityId = 32,
        AtCreationForView = 64,
        LoadForSync = 128,
        /// <summary>Loads what a synchronisation captures (the TFI rows changed since the last one).</summary>
        CaptureSync = 256
    }
}
