using System;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>A plot that can be sent to the Mileos service: its id, a line describing it (name, surface, unit) and its farm.</summary>
    public class DetailsByPlot
    {
        public Guid Id { get; set; }

        public string Infos { get; set; }

        public Guid FarmId { get; set; }

        public string FarmName { get; set; }
    }
}
