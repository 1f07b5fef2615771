/*
 * Narrows harvest invoices by kind, farm group, harvest year or id lists, and its Have properties
 * report whether each list is set and non-empty.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>Filter of the harvest invoices: by kind, farm group, harvest year or id.</summary>
    public class HarvestInvoiceFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public List<HarvestInvoiceKind> HarvestInvoiceKinds { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public List<Guid> HarvestYearIds { get; set; }

        public List<Guid> IdsToLoad { get; set; }

        /// <summary>
        /// A null list and an empty list both give false here.
        /// </summary>
        public bool HaveFarmGroups => FarmGroupIds != null && FarmGroupIds.Count > 0;

        public bool HaveHarvestYearIds => HarvestYearIds != null && HarvestYearIds.Count > 0;

        public bool HaveIdsToLoad => IdsToLoad != null && IdsToLoad.Count > 0;
    }
}
