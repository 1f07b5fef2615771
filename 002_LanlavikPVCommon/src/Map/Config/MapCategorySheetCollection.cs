using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>The sheets of a category of a map.</summary>
    public class MapCategorySheetCollection : List<MapCategorySheet>
    {
        public MapCategorySheetCollection()
        {
        }

        public MapCategorySheetCollection(IEnumerable<MapCategorySheet> items)
            : base(items)
        {
        }
    }
}
