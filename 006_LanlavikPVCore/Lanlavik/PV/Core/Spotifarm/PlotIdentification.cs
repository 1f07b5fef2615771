using System;

namespace Lanlavik.PV.Core.Spotifarm
{
    /// <summary>How a plot is known to Spotifarm: its id and name, and the domain, farm group and farm it belongs to.</summary>
    public class PlotIdentification
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int DomainId { get; set; }

        public string FarmGroupId { get; set; }

        public string FarmId { get; set; }

        public string FarmName { get; set; }
    }
}
