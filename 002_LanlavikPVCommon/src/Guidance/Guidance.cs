using System;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>A guidance (PV.Guidance): the work of a plot by a guided equipment.</summary>
    public class Guidance
    {
        public Guid Id { get; set; }

        public Guid? PlotId { get; set; }
    }
}
