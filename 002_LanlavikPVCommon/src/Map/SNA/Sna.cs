using System;

namespace Lanlavik.PV.Common.Map.SNA
{
    /// <summary>A non-agricultural surface (PV.SNA) of a farm for a harvest year.</summary>
    public class Sna
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Number of the surface (PV.SNA.SNANumber).</summary>
        public string Number { get; set; }

        public SnaCategory Category { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }
    }
}
