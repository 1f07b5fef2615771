using System;

namespace Lanlavik.PV.Common.Report
{
    /// <summary>Where to go on writing the synthetic log of a task instance: its title line and the last order used.</summary>
    public class SyntheticLogInfo
    {
        public Guid TitleId { get; set; }

        public int LastOrder { get; set; }
    }
}
