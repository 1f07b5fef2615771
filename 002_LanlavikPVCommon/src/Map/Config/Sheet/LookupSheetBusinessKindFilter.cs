using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the lookup of sheet business kinds.</summary>
    public class LookupSheetBusinessKindFilter : LookupFilterBase<Guid>
    {
        /// <summary>Only the kinds of this kind of sheet (null: every kind).</summary>
        public SheetBusinessKindKind? SheetBusinessKindKind { get; set; }

        /// <summary>Only the kinds of which several sheets may be made.</summary>
        public bool IsMultiple { get; set; }
    }
}
