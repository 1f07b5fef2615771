using System;
using System.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// What is selected on a map, counted for the status bar and the commands (how many objects, points, polygons), the
    /// selection tool in use and how a selected object is named in the status bar.
    /// </summary>
    public class PVMapEngineSelection
    {
        private readonly MapEngineRef _content;

        public PVMapEngineSelection(MapEngineRef content, ToolSelect tool)
        {
            _content = content;
            Tool = tool;
        }

        /// <summary>The selection tool the map uses (the engine's, or a module's own while it runs).</summary>
        public ToolSelect Tool { get; set; }

        /// <summary>Gives the status bar's label of a selected map object; null shows none.</summary>
        public Func<Guid, string> GetMapObjectLabel { get; set; }

        public int TotalCount => _content.Selection.Count;

        public int SelectedPointsCount => _content.Selection.Count(item => item.Geometry?.GeometryType == GeometryType.Point);

        public int SelectedPolygonsCount => _content.Selection.Count(item => item.Geometry?.GeometryType is GeometryType.Polygon or GeometryType.MultiPolygon);
    }
}
