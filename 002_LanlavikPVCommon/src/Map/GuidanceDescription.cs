using System;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// A guidance whose map objects a device sent: the guidance and its plot (an empty id for a free guidance without plot), so
    /// that the objects of a guidance whose plot is gone are dropped.
    /// </summary>
    public class GuidanceDescription
    {
        public Guid GuidanceId { get; set; }

        public Guid? PlotId { get; set; }
    }
}
