using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>An operation of the operation synthesis: its realized cost and duration (hours).</summary>
    public class OperationItemSubKind
    {
        public Guid SubOperationId { get; set; }

        public string SubOperationName { get; set; }

        public decimal Cost { get; set; }

        public decimal Duration { get; set; }
    }
}
