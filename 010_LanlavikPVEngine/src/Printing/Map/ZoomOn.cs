using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.Map
{
    /// <summary>A frame fitted on objects of a sheet (the whole sheet when no object is given), at a scale if one is given.</summary>
    public class ZoomOn : ViewBase
    {
        public Guid SheetId { get; set; }

        public List<Guid> MapObjectIds { get; set; }

        public double? Scale { get; set; }
    }
}
