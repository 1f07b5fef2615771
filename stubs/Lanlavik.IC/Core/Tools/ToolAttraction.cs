// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolAttraction: the snapping of the drawing tools, how
// near (in pixels) a point is drawn to the points or segments of which geometries.
namespace Lanlavik.IC.Core.Tools
{
    public class ToolAttraction : Tool
    {
        public ToolAttraction()
        {
        }

        /// <summary>An attraction of the caller's, on the manager's map (added to it with ToolManager.Add).</summary>
        public ToolAttraction(ToolManager toolManager)
        {
        }

        /// <summary>The geometries a drawn point is snapped to.</summary>
        public enum Targets
        {
            OnDataStore,
            OnSheetPlot,
            OnSheetPlanning,
            OnSheetIrrigation,
            Field,
            Fields,
            KeyPoint,
            FixedPoint,
            /// <summary>The segments of the geometries (the cut band follows an edge).</summary>
            Segment
        }

        /// <summary>Whether the circle of the attraction's reach is drawn around the cursor.</summary>
        public bool ShowCircle { get; set; } = true;

        public int AttractionSize { get; set; }

        public bool AttractOnPoints { get; set; }

        public bool AttractOnSegments { get; set; }

        public Targets Target { get; set; }

        /// <summary>Whether the mouse cursor itself is drawn to the targets while it moves (not only the points clicked).</summary>
        public bool MouseAttractionActive { get; set; }
    }
}
