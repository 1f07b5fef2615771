// Stand-in for Lanlavik.Reporting.Data.DataBreakingParameters: when the engine breaks a print into steps.
using System;

namespace Lanlavik.Reporting.Data
{
    public class DataBreakingParameters
    {
        /// <summary>Time a step may run before DataTimeout is raised.</summary>
        public TimeSpan TimeOut { get; set; }

        /// <summary>Size (bytes of data) a step may reach before DataSizeOut is raised; null for no limit.</summary>
        public long? MaxSize { get; set; }
    }
}
