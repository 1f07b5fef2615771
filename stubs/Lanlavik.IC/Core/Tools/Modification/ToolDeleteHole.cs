// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.Modification.ToolDeleteHole: takes holes out of the
// polygon selected on the active sheet, the hole the user points at; each removal can be taken back, all of them dropped;
// Validate writes the polygon back to the sheet.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Common;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Tools.Modification
{
    public class ToolDeleteHole : Tool, INotifyPropertyChanged
    {
        private readonly MapEngineRef _content;
        private readonly Stack<NetTopologySuite.Geometries.Polygon> _previous = new Stack<NetTopologySuite.Geometries.Polygon>();
        private Guid _sheetId;
        private Guid _geometryId;
        private NetTopologySuite.Geometries.Polygon _current;

        public ToolDeleteHole(ToolManager toolManager)
        {
            _content = toolManager.Content;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Keys CancelKey { get; set; }

        public Keys CancelAllKey { get; set; }

        public Keys ValidateKey { get; set; }

        /// <summary>Whether a hole was taken out and not written back yet.</summary>
        public bool IsModified => _previous.Count != 0;

        /// <summary>The polygon as the removals left it; null when no polygon is selected.</summary>
        public Geometries.Polygon GetCurrent() => Take() ? new Geometries.Polygon(_current, _content.Map.Sheets.Get(_sheetId)?.Get(_geometryId)?.Geometry?.SrsId) : null;

        /// <summary>Takes out the hole of the selected polygon holding that point (map coordinates); false when none does.</summary>
        public bool DeleteHoleAt(Point2d point)
        {
            if (!Take())
                return false;
            var location = new NetTopologySuite.Geometries.Point(point.X, point.Y);
            LinearRing[] holes = _current.Holes;
            int index = Array.FindIndex(holes, hole => new NetTopologySuite.Geometries.Polygon(hole).Covers(location));
            if (index < 0)
                return false;
            _previous.Push(_current);
            _current = new NetTopologySuite.Geometries.Polygon(_current.Shell, holes.Where((hole, i) => i != index).ToArray());
            OnChanged();
            return true;
        }

        /// <summary>Puts back the hole taken out last.</summary>
        public void Cancel()
        {
            if (_previous.Count == 0)
                return;
            _current = _previous.Pop();
            OnChanged();
        }

        /// <summary>Puts back every hole taken out.</summary>
        public void CancelAll()
        {
            if (_previous.Count == 0)
                return;
            while (_previous.Count > 1)
                _previous.Pop();
            _current = _previous.Pop();
            OnChanged();
        }

        /// <summary>Writes the polygon without the holes taken out back to the sheet.</summary>
        public void Validate()
        {
            if (!IsModified)
                return;
            SheetRef sheet = _content.Map.Sheets.Get(_sheetId);
            GeoObject geoObject = sheet?.Get(_geometryId)?.Get();
            if (geoObject != null)
            {
                geoObject.Geometry = new Geometries.Polygon(_current, geoObject.Geometry?.SrsId);
                sheet.Add(geoObject);
                OnModified(_sheetId, new[] { _geometryId });
            }
            _previous.Clear();
            OnChanged();
        }

        /// <summary>Takes the polygon selected on the active sheet (the one taken before while it stays selected).</summary>
        private bool Take()
        {
            SheetRef sheet = _content.Map.ActiveSheet;
            GeometryRef selected = _content.Selection.Count == 1 ? _content.Selection.First() : null;
            if (sheet == null || selected == null || !sheet.Contains(selected.Id) || selected.Geometry?.Geometry is not NetTopologySuite.Geometries.Polygon polygon)
            {
                _current = null;
                _previous.Clear();
                return false;
            }
            if (_current == null || selected.Id != _geometryId || sheet.Id != _sheetId)
            {
                _sheetId = sheet.Id;
                _geometryId = selected.Id;
                _current = (NetTopologySuite.Geometries.Polygon)polygon.Copy();
                _previous.Clear();
            }
            return true;
        }

        private void OnChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsModified)));
    }
}
