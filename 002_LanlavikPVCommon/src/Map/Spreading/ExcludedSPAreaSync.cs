using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>An excluded area of a spreading unit as the devices synchronise it.</summary>
    public class ExcludedSPAreaSync
    {
        public Guid Id { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid SPEKindId { get; set; }

        public SpreadingAbilities? BadAbility { get; set; }

        public List<ExcludedSPAreaCause> Causes { get; set; } = new List<ExcludedSPAreaCause>();
    }
}
