/*
 * A list of MapCategory items that can start empty or as a copy of another sequence; a null
 * sequence throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>The categories of a map.</summary>
    public class MapCategoryCollection : List<MapCategory>
    {
        public MapCategoryCollection()
        {
        }

        public MapCategoryCollection(IEnumerable<MapCategory> items)
            : base(items)
        {
        }
    }
}
