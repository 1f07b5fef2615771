using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for the equipment of a plot action support: optional action and support ids, flags
    /// for external third and farm labor rights, IsExport, and NeedEcoDatas.
    /// </summary>
    public class PlotActionSupportEquipmentFilter : PrintingFilterBase
    {
        public Guid? ActionId { get; set; }

        public bool HasExternalThirdRight { get; set; }

        public bool HasFarmLaborRight { get; set; }

        public bool IsExport { get; set; }

        public bool NeedEcoDatas { get; set; }

        public Guid? SupportId { get; set; }

    }
}
