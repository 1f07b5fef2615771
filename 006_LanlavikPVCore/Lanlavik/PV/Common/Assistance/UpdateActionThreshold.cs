namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>An assistance action changing the action thresholds of the domain (plots, production factors, total size) against those of the licence.</summary>
    public class UpdateActionThreshold
    {
        public string Password { get; set; }

        /// <summary>The password as typed, where the errors are shown.</summary>
        public string ReadablePassword { get; set; }

        public int? NewDomainPlotCount { get; set; }

        public int? NewDomainProdFactCount { get; set; }

        public int? NewDomainTotalSize { get; set; }

        public int? LanlavikPlotCount { get; set; }

        public int? LanlavikProdFactCount { get; set; }

        public int? LanlavikTotalSize { get; set; }

        /// <summary>The current domain's thresholds as stored (null when the domain has none).</summary>
        public int? CurrentDomainPlotCount { get; set; }

        public int? CurrentDomainProdFactCount { get; set; }

        public int? CurrentDomainTotalSize { get; set; }
    }
}
