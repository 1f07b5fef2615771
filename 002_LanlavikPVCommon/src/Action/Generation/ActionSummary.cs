using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action.Generation
{
    /// <summary>An action of a plot summed up for the action generation: its operation, start and duration, the surface
    /// worked, the supplies given and the farm labors who did it.</summary>
    public class ActionSummary
    {
        public Guid Id { get; set; }

        public DateTime StartingDate { get; set; }

        public int Duration { get; set; }

        public Guid OperationId { get; set; }

        public decimal WorkedSurface { get; set; }

        public Guid SurfaceUnitId { get; set; }

        public HashSet<Guid> FarmlaborIds { get; set; }

        public List<Supply> Supplies { get; set; }
    }
}
