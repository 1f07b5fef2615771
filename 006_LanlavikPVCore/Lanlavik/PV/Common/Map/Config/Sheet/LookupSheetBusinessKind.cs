using System;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>A business kind of sheets as the lookups list it: its kind and type, scales and whether several, named sheets may be made.</summary>
    public class LookupSheetBusinessKind
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public SheetBusinessKindKind SheetBusinessKindKind { get; set; }

        public SheetBusinessKindType SheetBusinessKindType { get; set; }

        public int MinScale { get; set; }

        public int MaxScale { get; set; }

        public short IsMultiple { get; set; }

        public short IsNameable { get; set; }
    }
}
