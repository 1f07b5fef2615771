// Stand-in for the maker's framework class Lanlavik.IC.Core.Map: the sheets of a map, and the active one (the sheet the
// tools work on).
using System;

namespace Lanlavik.IC.Core
{
    public class Map
    {
        public SheetCollection Sheets { get; } = new SheetCollection();

        /// <summary>Id of the active sheet; Guid.Empty when none.</summary>
        public Guid ActiveSheetId { get; set; }

        /// <summary>The active sheet; null when none is active or it is not in the map.</summary>
        public SheetRef ActiveSheet
        {
            get => Sheets.Get(ActiveSheetId);
            set => ActiveSheetId = value?.Id ?? Guid.Empty;
        }
    }
}
