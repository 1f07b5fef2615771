// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolManager: the tools a map engine always has, each
// acting on the engine's content (the selection tool, the sheet tool, the zoom).
using System.Drawing;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolManager
    {
        public ToolManager(MapContent content, Size size = default)
        {
            Zoom = new ZoomTool(size);
            Select = new ToolSelect(content);
            Sheet = new ToolSheet(content);
        }

        /// <summary>Selects and unselects geometries of the active sheet.</summary>
        public ToolSelect Select { get; }

        /// <summary>The sheets of the map and the active one.</summary>
        public ToolSheet Sheet { get; }

        /// <summary>The extent the map shows.</summary>
        public ZoomTool Zoom { get; }
    }
}
