using Lanlavik.PV.Common.Map.Config;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>A map (its kind's number) and its categories of sheets, as configured (PV.MapCategory). It stands above 002, whose
    /// files name the Lanlavik.PV.Common.Map namespace as Map.</summary>
    public class Map
    {
        /// <summary>The map kind's number (MapKind).</summary>
        public int Id { get; set; }

        public string Name { get; set; }

        public MapCategoryCollection MapCategories { get; set; }
    }
}
