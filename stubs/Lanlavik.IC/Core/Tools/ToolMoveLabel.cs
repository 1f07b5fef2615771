// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolMoveLabel: moves the labels of the geometries of
// the active sheet its filter keeps, by their anchor or their base point; each move can be taken back, all of them
// dropped; GetCurrent gives the geometries whose label moved, Validate keeps the positions on the sheet.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolMoveLabel : Tool, INotifyPropertyChanged, IDisposable
    {
        /// <summary>The point of a label the user holds.</summary>
        public enum LabelPoint
        {
            None,
            Anchor,
            Base
        }

        private readonly MapEngineRef _content;
        private readonly Dictionary<Guid, LabelPosition> _original = new Dictionary<Guid, LabelPosition>();
        private readonly List<(Guid Id, LabelPosition Previous)> _history = new List<(Guid, LabelPosition)>();
        private LabelPoint _currentPoint;

        public ToolMoveLabel(ToolManager toolManager)
        {
            _content = toolManager.Content;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The geometries whose label may be moved.</summary>
        public Func<GeometryRef, bool> GeometryFilter { get; set; } = geometry => true;

        /// <summary>The point of the label the user holds.</summary>
        public LabelPoint CurrentPoint
        {
            get => _currentPoint;
            set
            {
                if (_currentPoint == value)
                    return;
                _currentPoint = value;
                OnChanged(nameof(CurrentPoint));
            }
        }

        /// <summary>Whether a label has been moved.</summary>
        public bool IsMoved => _history.Count > 0;

        /// <summary>Moves the label of a geometry of the active sheet (the user's drag of its anchor or base).</summary>
        public void Move(Guid geometryId, Point2d to)
        {
            GeometryRef geometry = _content.Map.ActiveSheet?.Get(geometryId);
            if (geometry == null || !GeometryFilter(geometry) || CurrentPoint == LabelPoint.None)
                return;
            LabelPosition previous = geometry.LabelPosition;
            if (!_original.ContainsKey(geometryId))
                _original[geometryId] = previous;
            Point2d anchor = previous?.Anchor ?? to;
            Point2d @base = previous?.Base ?? to;
            geometry.LabelPosition = CurrentPoint == LabelPoint.Anchor ? new LabelPosition(to, @base) : new LabelPosition(anchor, to);
            _history.Add((geometryId, previous));
            OnChanged(nameof(IsMoved));
        }

        /// <summary>The geometries whose label has been moved, as they stand.</summary>
        public List<GeometryRef> GetCurrent()
        {
            SheetRef sheet = _content.Map.ActiveSheet;
            return sheet == null ? new List<GeometryRef>() : _original.Keys.Select(sheet.Get).Where(item => item != null).ToList();
        }

        /// <summary>Takes the last move back.</summary>
        public void Cancel()
        {
            if (_history.Count == 0)
                return;
            (Guid id, LabelPosition previous) = _history[_history.Count - 1];
            _history.RemoveAt(_history.Count - 1);
            GeometryRef geometry = _content.Map.ActiveSheet?.Get(id);
            if (geometry != null)
                geometry.LabelPosition = previous;
            if (!_history.Any(item => item.Id == id))
                _original.Remove(id);
            OnChanged(nameof(IsMoved));
        }

        /// <summary>Drops every move.</summary>
        public void CancelAll()
        {
            while (_history.Count > 0)
                Cancel();
        }

        /// <summary>Keeps the positions the labels have (the moves can no longer be taken back).</summary>
        public void Validate()
        {
            _history.Clear();
            _original.Clear();
            OnChanged(nameof(IsMoved));
        }

        public void Dispose()
        {
            _history.Clear();
            _original.Clear();
        }

        private void OnChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
