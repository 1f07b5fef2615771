using System;

namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>An untreated zone (ZNT) of a farm around an exclusion cause, of one ZNT kind (PV.ExclusionZntZone),
    /// drawn by a map object.</summary>
    public class ExclusionZntZone
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid ExclusionCauseId { get; set; }

        public Guid ZntKindId { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }
    }
}
