using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A zone of a farm where one kind of effluent may not be spread because of an exclusion cause
    /// (PV.ExclusionZone), drawn by a map object; the distance from the cause when one applies.</summary>
    public class ExclusionZone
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
