using System;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// A reference line a device sent: its map object, the line and its plot (null without plot), so that the line of a plot
    /// that is gone is dropped.
    /// </summary>
    public class ReferenceLineDescription
    {
        public Guid MapObjectId { get; set; }

        public Guid ReferenceLineId { get; set; }

        public Guid? PlotId { get; set; }
    }
}
