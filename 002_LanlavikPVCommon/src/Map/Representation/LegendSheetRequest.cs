using System;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>A sheet whose legend is asked for, with the filter of the objects counted.</summary>
    public class LegendSheetRequest
    {
        public Guid Id { get; set; }

        public FilterBase Filter { get; set; }
    }
}
