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

        public ToolModificationGeometry()
        {
        }

        public ToolModificationGeometry(Guid geometryId, GeometryBase geometry)
        {
            GeometryId = geometryId;
            _current = geometry;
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

        /// <summary>Replaces the edited shape and tells the listeners.</summary>
        public void SetCurrent(GeometryBase geometry)
        {
            _current = geometry;
            GeometryUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
