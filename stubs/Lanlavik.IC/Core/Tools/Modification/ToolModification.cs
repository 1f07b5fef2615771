// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.Modification.ToolModification: edits the geometries
// selected on the active sheet, one handle each (polygons and lines); each change can be taken back, all of them dropped,
// the shapes simplified; Validate writes the modified shapes back to the sheet.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Core.Geometries;
using NetTopologySuite.Simplify;

namespace Lanlavik.IC.Core.Tools.Modification
{
    public class ToolModification : Tool, INotifyPropertyChanged, IDisposable
    {
        private readonly MapEngineRef _content;
        private readonly Guid _sheetId;
        private readonly List<ToolModificationGeometry> _changed = new List<ToolModificationGeometry>();

        public ToolModification(ToolManager toolManager)
        {
            _content = toolManager.Content;
            SheetRef sheet = _content.Map.ActiveSheet;
            _sheetId = sheet?.Id ?? Guid.Empty;
            foreach (GeometryRef geometry in _content.Selection.Where(item => sheet != null && sheet.Contains(item.Id)))
            {
                ToolModificationGeometry tool = geometry.Geometry?.Geometry is NetTopologySuite.Geometries.ILineal
                    ? new ToolModificationLine(geometry.Id, geometry.Geometry)
                    : new ToolModificationPolygon(geometry.Id, geometry.Geometry);
                tool.GeometryUpdated += Tool_GeometryUpdated;
                Tools.Add(tool);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised each time one of the shapes changes.</summary>
        public event EventHandler Updated;

        public Keys CancelKey { get; set; }

        public Keys CancelAllKey { get; set; }

        public Keys ValidateKey { get; set; }

        /// <summary>One handle per geometry edited.</summary>
        public List<ToolModificationGeometry> Tools { get; } = new List<ToolModificationGeometry>();

        public int PolygonCount => Tools.OfType<ToolModificationPolygon>().Count();

        public int LineCount => Tools.OfType<ToolModificationLine>().Count();

        public bool IsModified => Tools.Any(item => item.IsModified);

        /// <summary>Whether every shape is a valid geometry.</summary>
        public bool IsValid => Tools.All(item => item.GetCurrentRef() != null && item.GetCurrentRef().IsValid());

        /// <summary>How many vertices are being moved (the user's drag).</summary>
        public int IsModifyingCount { get; set; }

        /// <summary>The distance the vertex being moved has gone; -1 while none is moved.</summary>
        public double ModificationDistance { get; set; } = -1;

        /// <summary>Takes the last change back.</summary>
        public void Cancel()
        {
            if (_changed.Count == 0)
                return;
            ToolModificationGeometry tool = _changed[_changed.Count - 1];
            _changed.RemoveAt(_changed.Count - 1);
            tool.GeometryUpdated -= Tool_GeometryUpdated;
            tool.Undo();
            tool.GeometryUpdated += Tool_GeometryUpdated;
            OnUpdated();
        }

        /// <summary>Drops every change.</summary>
        public void CancelAll()
        {
            _changed.Clear();
            foreach (ToolModificationGeometry tool in Tools)
            {
                tool.GeometryUpdated -= Tool_GeometryUpdated;
                tool.Reset();
                tool.GeometryUpdated += Tool_GeometryUpdated;
            }
            OnUpdated();
        }

        /// <summary>Simplifies each shape within the tolerance (map units), keeping it valid.</summary>
        public void Simplify(double tolerance)
        {
            foreach (ToolModificationGeometry tool in Tools)
            {
                GeometryBase current = tool.GetCurrentRef();
                if (current?.Geometry != null)
                    tool.SetCurrent(new GeometryBase(TopologyPreservingSimplifier.Simplify(current.Geometry, tolerance), current.SrsId));
            }
        }

        /// <summary>Writes the modified shapes back to the sheet.</summary>
        public void Validate()
        {
            SheetRef sheet = _content.Map.Sheets.Get(_sheetId);
            foreach (ToolModificationGeometry tool in Tools.Where(item => item.IsModified))
            {
                GeoObject geoObject = sheet?.Get(tool.GeometryId)?.Get();
                if (geoObject == null)
                    continue;
                geoObject.Geometry = tool.GetCurrentRef();
                sheet.Add(geoObject);
                tool.Commit();
            }
            _changed.Clear();
            OnModified(_sheetId, Tools.Select(item => item.GeometryId));
            OnUpdated();
        }

        public void Dispose()
        {
            foreach (ToolModificationGeometry tool in Tools)
                tool.GeometryUpdated -= Tool_GeometryUpdated;
        }

        private void Tool_GeometryUpdated(object sender, EventArgs e)
        {
            _changed.Add((ToolModificationGeometry)sender);
            OnUpdated();
        }

        private void OnUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsModified)));
        }
    }

    /// <summary>The edit of a polygon, vertex by vertex.</summary>
    public class ToolModificationPolygon : ToolModificationGeometry
    {
        public ToolModificationPolygon(Guid geometryId, GeometryBase geometry) : base(geometryId, geometry)
        {
        }
    }

    /// <summary>The edit of a line, vertex by vertex.</summary>
    public class ToolModificationLine : ToolModificationGeometry
    {
        public ToolModificationLine(Guid geometryId, GeometryBase geometry) : base(geometryId, geometry)
        {
        }
    }
}
