using System;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Loading
{
    /// <summary>What a load of map objects asks for: the sheet and its kind, the filter of the objects, the zone to load, and the sheet settings and theme of the labels and aspects.</summary>
    public class RequestDataMapParameters
    {
        public FilterBase Filter { get; set; }

        public Guid SheetId { get; set; }

        /// <summary>Kind of the sheet; None when the caller does not know it (it is then read from the sheet).</summary>
        public SheetBusinessKindKind SheetBusinessKindKind { get; set; }

        /// <summary>Area to load; null for the whole sheet.</summary>
        public ZoneToLoad ZoneToLoad { get; set; }

        public Guid MapSheetSettingsId { get; set; }

        /// <summary>Variable of the theme; empty when no labels or aspects are wanted.</summary>
        public Guid ThemeId { get; set; }
    }
}
