using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>An exclusion zone of the spreading plan (PV.ExclusionSPZone): a cause, an effluent kind and the distance
    /// around the cause, drawn by a map object.</summary>
    public class ExclusionSPZone
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid ExclusionCauseId { get; set; }

        public Guid SPEKindId { get; set; }

        public double? Distance { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }
    }
}
