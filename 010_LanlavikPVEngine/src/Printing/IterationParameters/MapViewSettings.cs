using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// How the pages of a map print are framed: what is taken in, the scale, and for printing zones either the
    /// zones picked (in their order) or the sheets whose zones are all printed.
    /// </summary>
    public class MapViewSettings
    {
        public MapGripKind MapGripKind { get; set; }

        public ScaleKind ScaleKind { get; set; }

        public double Scale { get; set; }

        public List<Guid> PrintingZoneIds { get; set; }

        public List<Guid> PrintingZoneSheetIds { get; set; }
    }
}
