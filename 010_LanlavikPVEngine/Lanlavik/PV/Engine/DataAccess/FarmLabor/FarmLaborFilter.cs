using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.DataAccess.FarmLabor
{
    /// <summary>
    /// Filter of the loader of the farm labourers printed: the labourers, and for their actions the statuses taken
    /// (planned, realized: 1 takes them) and the period.
    /// </summary>
    /// <remarks>In the farm-labour DAL's namespace, where its users see it; the DAL part that imports the third family's FarmLaborFilter does not.</remarks>
    public class FarmLaborFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase
    {
        public List<Guid> FarmLaborIds { get; set; }

        public short IsPlannedAction { get; set; }

        public short IsRealizedAction { get; set; }

        public DateTime? StartingDate { get; set; }

        public DateTime? EndingDate { get; set; }
    }
}
