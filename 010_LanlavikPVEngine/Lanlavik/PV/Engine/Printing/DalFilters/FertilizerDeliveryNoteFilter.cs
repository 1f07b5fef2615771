using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters
{
    /// <summary>Filter of the loader of the fertilizer delivery note print: the delivery notes printed.</summary>
    public class FertilizerDeliveryNoteFilter
    {
        public List<Guid> FertilizerDeliveryNoteIds { get; set; }
    }
}
