using System;
using System.Collections.Generic;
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

        /// <summary>Brings the selection up to date with the map: the selected objects no longer on any sheet of the map
        /// (unloaded, deleted) are unselected, and the selected ones are read again as their sheets hold them now.</summary>
        public void Update()
        {
            List<GeometryRef> selected = _content.Selection.ToList();
            var current = new List<GeometryRef>();
            foreach (GeometryRef item in selected)
            {
                GeometryRef held = _content.Map.Sheets.Select(sheet => sheet.Get(item.Id)).FirstOrDefault(geometry => geometry != null);
                if (held != null)
                    current.Add(held);
            }
            _content.Selection.Update(Enumerable.Empty<GeometryRef>(), selected);
            _content.Selection.Update(current, Enumerable.Empty<GeometryRef>());
        }

        public int SelectedPointsCount => _content.Selection.Count(item => item.Geometry?.GeometryType == GeometryType.Point);

        public int SelectedPolygonsCount => _content.Selection.Count(item => item.Geometry?.GeometryType is GeometryType.Polygon or GeometryType.MultiPolygon);
    }
}
