using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the sheet lookup.</summary>
    public class LookupSheetFilter : LookupFilterBase<Guid>
    {
        /// <summary>The sheets the user has no right on are left out.</summary>
        public bool ApplyRights { get; set; }

        /// <summary>Sheets not offered (those already chosen).</summary>
        public HashSet<Guid> SheetsToHideIds { get; set; }

        /// <summary>Only the sheets shown on this map (a MapKind number).</summary>
        public int? MapId { get; set; }
    }
}
