/*
 * Supply entry filter carrying two info levels, one for the entries and one for the entry kinds,
 * plus the ids of the entries to load.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>Filter of the supply entries.</summary>
    public class SupplyEntryFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public SupplyEntryInfoLevel SupplyEntryInfoLevel { get; set; }

        public List<Guid> IdsToLoad { get; set; }

        public Lanlavik.PV.Common.Economic.Supply.SupplyEntryKindInfoLevel SupplyEntryKindInfoLevel { get; set; }
    }
}
