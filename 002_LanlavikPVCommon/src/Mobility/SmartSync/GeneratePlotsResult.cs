using System;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>The answer of a plot generation: the year generated, or why nothing was (SPGeneratePlotsErrorCode).</summary>
    public class GeneratePlotsResult
    {
        public bool IsValid { get; set; }

        public string ErrorCode { get; set; }

        public Guid ToHarvestYearId { get; set; }
    }
}
