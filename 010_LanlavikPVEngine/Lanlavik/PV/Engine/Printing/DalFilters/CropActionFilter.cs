using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Selects several actions of one crop through a list of action ids.
    /// </summary>
    public class CropActionFilter : PrintingFilterBase
    {
        public List<Guid> ActionIds { get; set; }

        public Guid CropId { get; set; }

    }
}
