using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>An excluded area of a plot as the devices synchronise it: its map object, effluent kind, causes and
    /// excluding abilities.</summary>
    public class ExcludedAreaSync
    {
        public Guid Id { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid SPEKindId { get; set; }

        public List<ExcludedAreaCause> Causes { get; set; } = new List<ExcludedAreaCause>();

        public List<SpreadingAbilities> BadAbilities { get; set; } = new List<SpreadingAbilities>();
    }
}
