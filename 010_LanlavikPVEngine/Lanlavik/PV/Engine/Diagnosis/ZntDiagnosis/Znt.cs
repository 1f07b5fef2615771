using System;

namespace Lanlavik.PV.Engine.Diagnosis.ZntDiagnosis
{
    /// <summary>One buffer zone a supply asks for on a plot: its kind, name and width, and the surface of the plot
    /// left for spreading outside it.</summary>
    public class Znt
    {
        public Guid? ZntKindId { get; set; }

        public string ZntName { get; set; }

        /// <summary>The width of the zone (m).</summary>
        public int? ZntDistance { get; set; }

        public decimal SpreadingSurface { get; set; }
    }
}
