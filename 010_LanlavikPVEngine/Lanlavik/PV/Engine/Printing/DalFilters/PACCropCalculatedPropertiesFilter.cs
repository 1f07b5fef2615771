using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for PAC crop calculated properties: a farm, a harvest year and a PAC crop, each
    /// optional.
    /// </summary>
    public class PACCropCalculatedPropertiesFilter : PrintingFilterBase
    {
        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public Guid? PACCropId { get; set; }

    }
}
