// Stand-in for the maker's framework class Lanlavik.IC.Core.MapContent: what a map engine shows, its map (sheets of
// geometries) and the selection of geometries.
namespace Lanlavik.IC.Core
{
    public class MapContent
    {
        public MapContent()
        {
            Map = new Map();
            Selection = new Selection();
        }

        public Map Map { get; }

        public Selection Selection { get; }
    }
}
