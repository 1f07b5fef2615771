using System;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>What a synchronisation task does with its concept's data.</summary>
    [Flags]
    public enum SyncTaskExecutionOptions
    {
        None = 0,

        /// <summary>The task reads the server's changes of its concept.</summary>
        PullData = 1
    }
}
