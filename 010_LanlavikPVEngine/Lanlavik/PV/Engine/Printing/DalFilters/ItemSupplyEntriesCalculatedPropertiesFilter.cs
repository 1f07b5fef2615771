using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>
    /// Criteria for calculated properties of supply entries: one supply entry and one supply, plus
    /// cadastral plot ids and an Ids list.
    /// </summary>
    public class ItemSupplyEntriesCalculatedPropertiesFilter : PrintingFilterBase
    {
        public List<Guid> CadastralPlotIds { get; set; }

        public List<Guid> Ids { get; set; }

        public Guid SupplyEntryId { get; set; }

        public Guid SupplyId { get; set; }

    }
}
