// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolManager: the tools a map engine always has, each
// acting on the engine's content (the selection tool, the sheet tool, the zoom).
using System.Drawing;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolManager
    {
        public ToolManager(MapEngineRef content, Size size = default)
        {
            Zoom = new ZoomTool(size, content);
            Select = new ToolSelect(content);
            Sheet = new ToolSheet(content);
            IO = new ToolIO(content);
        }

        /// <summary>Selects and unselects geometries of the active sheet.</summary>
        public ToolSelect Select { get; }

        /// <summary>The sheets of the map and the active one.</summary>
        public ToolSheet Sheet { get; }

        /// <summary>The engine's general settings.</summary>
        public ToolGeneral General { get; } = new ToolGeneral();

        /// <summary>The icons and geometries of the engine.</summary>
        public ToolIO IO { get; }

        /// <summary>The extent the map shows.</summary>
        public ZoomTool Zoom { get; }
    }
}
