using System;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Economic
{
    /// <summary>A support (PV.Support: the plot or spreading unit actions are made on) as the economic engine reads it:
    /// its farm, farm group and harvest year, its kind and its surface.</summary>
    public class Support
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid HarvestYearId { get; set; }

        public PVPlotKinds PVPlotKind { get; set; }

        public decimal Surface { get; set; }
    }
}
