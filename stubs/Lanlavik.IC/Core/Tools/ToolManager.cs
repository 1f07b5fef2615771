// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolManager: the tools a map engine always has, each
// acting on the engine's content (the selection tool, the sheet tool, the zoom).
using System.Collections.Generic;
using System.Drawing;
using Lanlavik.IC.Core.Tools.Cut;
using Lanlavik.IC.Core.Tools.Measure;

namespace Lanlavik.IC.Core.Tools
{
    public partial class ToolManager
    {
        public ToolManager(MapEngineRef content, Size size = default)
        {
            _content = content;
            Zoom = new ZoomTool(size, content);
            Select = new ToolSelect(content);
            Sheet = new ToolSheet(content);
            IO = new ToolIO(content);
            General = new ToolGeneral(Zoom, size);
            CutLine = new ToolCutLine(content);
            CutBand = new ToolCutBand(content);
            Tools = new List<Tool> { Pan, AngleChange, Attraction, Measure, CutLine, CutBand };
            foreach (Tool tool in Tools)
                tool.ActiveChanged += Tool_ActiveChanged;
        }

        /// <summary>Raised when a tool of the manager is switched on.</summary>
        public event System.EventHandler<ToolEventArgs> ToolStarted;

        private void Tool_ActiveChanged(object sender, System.EventArgs e)
        {
            var tool = (Tool)sender;
            if (tool.Active && Tools.Contains(tool))
                ToolStarted?.Invoke(this, new ToolEventArgs(tool));
        }

        /// <summary>The tools of the manager that act on the map (those added with <see cref="Add"/> too).</summary>
        public List<Tool> Tools { get; }

        /// <summary>The centre of the view.</summary>
        public ToolPan Pan { get; } = new ToolPan { Active = true };

        /// <summary>The angles the map is viewed under.</summary>
        public ToolAngleChange AngleChange { get; } = new ToolAngleChange();

        /// <summary>The snapping of the drawing tools.</summary>
        public ToolAttraction Attraction { get; } = new ToolAttraction();

        /// <summary>The measure of distances and surfaces.</summary>
        public ToolMeasure Measure { get; } = new ToolMeasure();

        /// <summary>The split of the selected polygons along a line.</summary>
        public ToolCutLine CutLine { get; }

        /// <summary>The cut of a band along an edge of the selected polygons.</summary>
        public ToolCutBand CutBand { get; }

        /// <summary>Adds a tool of the caller's to those of the manager.</summary>
        public void Add(Tool tool)
        {
            if (Tools.Contains(tool))
                return;
            Tools.Add(tool);
            tool.ActiveChanged += Tool_ActiveChanged;
        }

        /// <summary>Takes a tool added with <see cref="Add"/> out of the manager.</summary>
        public void Remove(Tool tool)
        {
            if (Tools.Remove(tool))
                tool.ActiveChanged -= Tool_ActiveChanged;
        }

        /// <summary>Selects and unselects geometries of the active sheet.</summary>
        public ToolSelect Select { get; }

        /// <summary>The sheets of the map and the active one.</summary>
        public ToolSheet Sheet { get; }

        /// <summary>The engine's general settings.</summary>
        public ToolGeneral General { get; }

        /// <summary>The icons and geometries of the engine.</summary>
        public ToolIO IO { get; }

        /// <summary>The extent the map shows.</summary>
        public ZoomTool Zoom { get; }
    }
}
