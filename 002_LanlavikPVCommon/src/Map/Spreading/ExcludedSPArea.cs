using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>
    /// An area of a spreading unit excluded from spreading one kind of effluent (PV.ExcludedSPArea), drawn by a map
    /// object: its causes and the spreading ability that excludes it, if any.
    /// </summary>
    public class ExcludedSPArea
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid SpreadingUnitId { get; set; }

        public Guid SPEKindId { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public SpreadingAbilities? BadAbility { get; set; }

        public List<ExcludedSPAreaCause> ExclusionCauses { get; set; } = new List<ExcludedSPAreaCause>();
    }
}
