// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.Modification.ToolModificationGeometry: the handle on
// one geometry a tool edits (its id, its current shape, the label shown on it while editing); told when its shape
// changes.
using System;
using System.ComponentModel;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.IC.Core.Tools.Modification
{
    public class ToolModificationGeometry : INotifyPropertyChanged
    {
        private GeometryBase _current;
        private GeometryBase _original;
        private readonly System.Collections.Generic.Stack<GeometryBase> _history = new System.Collections.Generic.Stack<GeometryBase>();

        public ToolModificationGeometry()
        {
        }

        public ToolModificationGeometry(Guid geometryId, GeometryBase geometry)
        {
            GeometryId = geometryId;
            _current = geometry;
            _original = geometry;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised each time the edited shape changes.</summary>
        public event EventHandler GeometryUpdated;

        /// <summary>The id of the geometry edited.</summary>
        public Guid GeometryId { get; set; }

        /// <summary>The label shown on the geometry while it is edited.</summary>
        public Label Label { get; set; }

        public Guid LabelStyleId { get; set; }

        public bool LabelVisible { get; set; }

        /// <summary>The edited shape as it stands (the tool's own instance: clone it to keep it).</summary>
        public GeometryBase GetCurrentRef() => _current;

        /// <summary>Whether the shape differs from the one the edit began with.</summary>
        public bool IsModified => !ReferenceEquals(_current, _original);

        /// <summary>Replaces the edited shape (the former one kept for <see cref="Undo"/>) and tells the listeners.</summary>
        public void SetCurrent(GeometryBase geometry)
        {
            _history.Push(_current);
            _current = geometry;
            GeometryUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Takes the last change back; false when there is none.</summary>
        public bool Undo()
        {
            if (_history.Count == 0)
                return false;
            _current = _history.Pop();
            GeometryUpdated?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Goes back to the shape the edit began with.</summary>
        public void Reset()
        {
            _history.Clear();
            _current = _original;
            GeometryUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Takes the shape as it stands as the one the edit begins with.</summary>
        public void Commit()
        {
            _history.Clear();
            _original = _current;
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
