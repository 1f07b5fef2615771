// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolManager (continued): the drawing tools a map engine
// always has (point, line, polygon, hole) and its distance helper, each made the first time it is asked for.
using Lanlavik.IC.Core.Tools.Creation;

namespace Lanlavik.IC.Core.Tools
{
    public partial class ToolManager
    {
        private ToolPoint _point;
        private ToolLine _line;
        private ToolPolygon _polygon;
        private ToolHole _hole;
        private ToolDistanceHelper _distanceHelper;

        public ToolPoint Point => _point ??= Kept(new ToolPoint(this));

        public ToolLine Line => _line ??= Kept(new ToolLine(this));

        public ToolPolygon Polygon => _polygon ??= Kept(new ToolPolygon(this));

        public ToolHole Hole => _hole ??= Kept(new ToolHole(this));

        /// <summary>The distances shown while drawing.</summary>
        public ToolDistanceHelper DistanceHelper => _distanceHelper ??= Kept(new ToolDistanceHelper());

        private T Kept<T>(T tool) where T : Tool
        {
            Add(tool);
            return tool;
        }
    }
}
