using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>An organic fertilizer supplied on a fertilizing plot in the previous campaigns, with its doses per campaign.</summary>
    public class PreviousInputFertilizer
    {
        public Guid FertilizerId { get; set; }

        /// <summary>Id of the previous input line (PV.PreviousInputFertilizer).</summary>
        public Guid PreviousInputFertilizerId { get; set; }
    }
}
