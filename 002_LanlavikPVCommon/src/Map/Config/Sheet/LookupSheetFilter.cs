using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the sheet lookup.</summary>
    public class LookupSheetFilter : LookupFilterBase<Guid>
    {
        /// <summary>The sheets the user has no right on are left out.</summary>
        public bool ApplyRights { get; set; }
    }
}
