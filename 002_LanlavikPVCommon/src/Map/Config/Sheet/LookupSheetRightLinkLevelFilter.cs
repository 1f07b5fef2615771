using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the right link level lookup: those of a kind of sheet.</summary>
    public class LookupSheetRightLinkLevelFilter : LookupFilterBase<int>
    {
        public SheetBusinessKindKind SheetBusinessKindKind { get; set; }
    }
}
