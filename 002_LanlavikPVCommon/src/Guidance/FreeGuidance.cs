using System;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>A guidance worked outside any plot, kept for a farm and a harvest year.</summary>
    public class FreeGuidance : Guidance
    {
        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }
    }
}
