using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>A right link level a sheet of a kind can have, as the lookups list it.</summary>
    public class LookupSheetRightLinkLevel
    {
        public RightLinkLevel RightLinkLevel { get; set; }

        public SheetBusinessKindKind SheetBusinessKindKind { get; set; }

        public string Name { get; set; }
    }
}
