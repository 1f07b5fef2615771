using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A cause of an excluded area: the kind of object it comes from and the exclusion distance around it.</summary>
    public class ExcludedAreaCause
    {
        public Guid ObjectKindId { get; set; }

        public double? Distance { get; set; }
    }
}
