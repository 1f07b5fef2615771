/*
 * Criteria for an action's equipment totals: an optional action, lists of livestock, fodder and
 * norm crop ids, and a block number with its IsBlockNumberFilter flag.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    public class ActionTotalEquipmentFilter : PrintingFilterBase
    {
        public Guid? ActionId { get; set; }

        public List<Guid> AverageLivestockIds { get; set; }

        public string BlockNumber { get; set; }

        public List<Guid> FodderIds { get; set; }

        public bool IsBlockNumberFilter { get; set; }

        public List<Guid> NormCropIds { get; set; }

    }
}
