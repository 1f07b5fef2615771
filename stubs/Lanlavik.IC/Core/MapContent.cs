// Stand-in for the maker's framework class Lanlavik.IC.Core.MapContent: what a map engine shows, its map (sheets of
// geometries), the selection of geometries, its drawing settings and the aspects its objects name.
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

        public MapSettings Settings { get; } = new MapSettings();

        public AspectRefCollection Aspects { get; } = new AspectRefCollection();
    }
}
