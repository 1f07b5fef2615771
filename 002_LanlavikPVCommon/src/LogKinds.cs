using System;

namespace Lanlavik.PV.Common
{
    /// <summary>Kinds of business entries of a task log: which to save, which to read back.</summary>
    [Flags]
    public enum LogKinds
    {
        None = 0,
        Business = 1,
        SynthBusiness = 2,
        /// <summary>The synthetic log, each line with its technical state.</summary>
        Synthetic = 4,
        TaskLog = 8,
        TraceByTaskPV = 16
    }
}
