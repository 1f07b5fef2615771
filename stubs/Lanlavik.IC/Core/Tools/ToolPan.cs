// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolPan: the point of the map the view is centred on.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolPan : Tool
    {
        /// <summary>The centre of the view, in the map's coordinates.</summary>
        public Point2d Position { get; set; }
    }
}
