using System;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>Which kinds of business entries of a task log to save.</summary>
    [Flags]
    public enum LogKinds
    {
        None = 0,
        Business = 1,
        SynthBusiness = 2
    }
}
