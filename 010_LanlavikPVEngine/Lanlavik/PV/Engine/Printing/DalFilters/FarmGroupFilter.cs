/*
 * Selects farm groups by a list of their ids.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    public class FarmGroupFilter : PrintingFilterBase
    {
        public List<Guid> FarmGroupIds { get; set; }

    }
}
