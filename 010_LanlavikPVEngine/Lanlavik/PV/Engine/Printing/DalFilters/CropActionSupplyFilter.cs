using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for an action's supplies on a crop, with both ids optional.
    /// </summary>
    public class CropActionSupplyFilter : PrintingFilterBase
    {
        public Guid? ActionId { get; set; }

        public Guid? CropId { get; set; }

    }
}
