using System;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>A category of sheets of a map (PV.MapCategory): its order, whether it is shown expanded, and its sheets.</summary>
    public class MapCategory
    {
        public Guid Id { get; set; }

        public Guid SheetCategoryId { get; set; }

        public int Order { get; set; }

        public bool IsExpanded { get; set; }

        public MapCategorySheetCollection MapCategorySheets { get; set; }
    }
}
