using System;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>The link of an object business kind to a sheet business kind, with its display order (PV.ObjectBusKind_SheetBusKind).</summary>
    public class ObjectBusinessKindSheetBusKind
    {
        public Guid ObjectBusinessKindId { get; set; }

        public Guid SheetBusinessKindId { get; set; }

        public int DisplayOrder { get; set; }
    }
}
