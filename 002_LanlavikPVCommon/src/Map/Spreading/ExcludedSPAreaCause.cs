using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A cause of an excluded area of a spreading unit: the kind of object nearby and the exclusion distance.</summary>
    public class ExcludedSPAreaCause
    {
        public Guid ObjectKindId { get; set; }

        public double? Distance { get; set; }
    }
}
