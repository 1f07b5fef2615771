using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>An assistance action changing a threshold of the domain: the concept, the new value and the one of the licence.</summary>
    public class UpdateThreshold
    {
        public string Password { get; set; }

        /// <summary>The password as typed, where the errors are shown.</summary>
        public string ReadablePassword { get; set; }

        public ThresholdConcept? ThresholdConcept { get; set; }

        public int? NewDomainThreshold { get; set; }

        /// <summary>The threshold of the licence; null when none.</summary>
        public int? LanlavikThreshold { get; set; }
    }
}
