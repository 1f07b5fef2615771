// Stand-in for the maker's framework class Lanlavik.IC.Core.MapEngineRef: what a map engine shows, its map (sheets of
// geometries), the selection of geometries, its drawing settings and the aspects its objects name.
namespace Lanlavik.IC.Core
{
    public class MapEngineRef
    {
        public MapEngineRef()
        {
            Map = new Map();
            Selection = new SelectionRef();
        }

        public Map Map { get; }

        public SelectionRef Selection { get; }

        public ContentSettings Settings { get; } = new ContentSettings();

        public AspectRefCollection Aspects { get; } = new AspectRefCollection();

        /// <summary>The label styles its objects name.</summary>
        public LabelStyleRefCollection LabelStyles { get; } = new LabelStyleRefCollection();

        /// <summary>The images (icons) its aspects name, by id.</summary>
        public ImageRefCollection Images { get; } = new ImageRefCollection();
    }
}
