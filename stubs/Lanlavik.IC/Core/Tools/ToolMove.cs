// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolMove: moves the geometries selected on the active
// sheet by a translation, the user dragging their centre; each move can be taken back, all of them dropped; Validate
// writes the moved geometries back to the sheet, and GetCurrent gives the translation made.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolMove : Tool, INotifyPropertyChanged, IDisposable
    {
        private readonly MapEngineRef _content;
        private readonly Guid _sheetId;
        private readonly List<Guid> _geometryIds;
        private readonly Point2d _start;
        private readonly List<Point2d> _history = new List<Point2d>();
        private Point2d _center;

        public ToolMove(ToolManager toolManager)
        {
            _content = toolManager.Content;
            SheetRef sheet = _content.Map.ActiveSheet;
            _sheetId = sheet?.Id ?? Guid.Empty;
            _geometryIds = _content.Selection.Where(item => sheet != null && sheet.Contains(item.Id)).Select(item => item.Id).ToList();

            var envelope = new NetTopologySuite.Geometries.Envelope();
            foreach (Guid id in _geometryIds)
            {
                NetTopologySuite.Geometries.Geometry geometry = sheet.Get(id)?.Geometry?.Geometry;
                if (geometry != null)
                    envelope.ExpandToInclude(geometry.EnvelopeInternal);
            }
            _start = envelope.IsNull ? new Point2d(0, 0) : new Point2d(envelope.Centre.X, envelope.Centre.Y);
            _center = _start;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The system the centre and the translation are expressed in.</summary>
        public string SrsId { get; set; }

        public Keys CancelKey { get; set; }

        public Keys CancelAllKey { get; set; }

        public Keys ValidateKey { get; set; }

        public bool AttractOnPoints { get; set; }

        public bool AttractOnSegments { get; set; }

        public bool ShowVertices { get; set; }

        /// <summary>The centre of the geometries moved; setting it moves them.</summary>
        public Point2d Center
        {
            get => _center;
            set
            {
                if (value.X == _center.X && value.Y == _center.Y)
                    return;
                _history.Add(_center);
                _center = value;
                OnChanged();
            }
        }

        /// <summary>Whether the geometries have been moved from where they stand on the sheet.</summary>
        public bool IsMoved => _center.X != _start.X || _center.Y != _start.Y;

        /// <summary>The translation made, in the tool's system (one entry: the geometries move together).</summary>
        public List<Tuple<string, Matrix2Dd>> GetCurrent()
        {
            return new List<Tuple<string, Matrix2Dd>> { Tuple.Create(SrsId, Matrix2Dd.GetTranslation(_center.X - _start.X, _center.Y - _start.Y)) };
        }

        /// <summary>Takes the last move back.</summary>
        public void Cancel()
        {
            if (_history.Count == 0)
                return;
            _center = _history[_history.Count - 1];
            _history.RemoveAt(_history.Count - 1);
            OnChanged();
        }

        /// <summary>Drops every move.</summary>
        public void CancelAll()
        {
            _history.Clear();
            _center = _start;
            OnChanged();
        }

        /// <summary>Writes the moved geometries back to the sheet.</summary>
        public void Validate()
        {
            if (!IsMoved)
                return;
            Matrix2Dd translation = GetCurrent()[0].Item2;
            SheetRef sheet = _content.Map.Sheets.Get(_sheetId);
            foreach (Guid id in _geometryIds)
            {
                GeoObject geoObject = sheet?.Get(id)?.Get();
                if (geoObject?.Geometry == null)
                    continue;
                geoObject.Geometry.Transform(translation);
                sheet.Add(geoObject);
            }
            OnModified(_sheetId, _geometryIds);
        }

        public void Dispose()
        {
            _history.Clear();
        }

        private void OnChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Center)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMoved)));
        }
    }
}
