/*
 * Criteria for an action's supply totals: HarvestYearId is a plain Guid and never null, while the
 * farm, action and supply ids are optional, along with a supply and crop pair, the block number
 * pair and AllExportFields.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    public class ActionTotalSupplyFilter : PrintingFilterBase
    {
        public Guid? ActionId { get; set; }

        public bool AllExportFields { get; set; }

        public string BlockNumber { get; set; }

        public Guid? FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool IsBlockNumberFilter { get; set; }

        public Guid? SupplyId { get; set; }

        public Tuple<Guid, Guid?> SupplyIdAndCropId { get; set; }

    }
}
