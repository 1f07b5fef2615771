using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>
    /// An area of a plot excluded from spreading one kind of effluent (PV.ExcludedArea), drawn by a map object: the
    /// causes (the objects nearby and their distances) and the spreading abilities that exclude it.
    /// </summary>
    public class ExcludedArea
    {
        public Guid Id { get; set; }

        public Guid PlotId { get; set; }

        public Guid SPEKindId { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public List<ExcludedAreaCause> Causes { get; set; } = new List<ExcludedAreaCause>();

        public List<SpreadingAbilities> BadAbilities { get; set; } = new List<SpreadingAbilities>();
    }
}
