// Stand-in for the creation tools of the maker's map engine (Lanlavik.IC.Core.Tools.Creation) that draw a geometry point
// by point (the line, the polygon, the hole): the user's clicks add points (AddPoint, from the map control), Cancel takes
// the last one back, CancelAll drops them all; the tool tells each change (Updated).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Tools.Creation
{
    public abstract class ToolPointsCreation : Tool, INotifyPropertyChanged
    {
        private readonly List<Point2d> _points = new List<Point2d>();

        protected ToolPointsCreation(ToolManager toolManager)
        {
            ToolManager = toolManager;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when a point is added or taken back.</summary>
        public event EventHandler Updated;

        protected ToolManager ToolManager { get; }

        public Keys CancelKey { get; set; }

        public Keys CancelAllKey { get; set; }

        public Keys ValidateKey { get; set; }

        /// <summary>The colour the geometry is drawn in while it is valid.</summary>
        public Color ValidColor { get; set; }

        /// <summary>The points drawn, in order.</summary>
        public IReadOnlyList<Point2d> Points => _points;

        public int PointCount => _points.Count;

        public bool IsCancelPossible => _points.Count > 0;

        /// <summary>Whether the points drawn make a geometry that may be validated.</summary>
        public abstract bool IsValid { get; }

        /// <summary>Adds a point (the map control's click).</summary>
        public void AddPoint(Point2d point)
        {
            _points.Add(point);
            OnUpdated();
        }

        /// <summary>Takes the last point back.</summary>
        public void Cancel()
        {
            if (_points.Count == 0)
                return;
            _points.RemoveAt(_points.Count - 1);
            OnUpdated();
        }

        /// <summary>Raised when the drawing is validated, before its points are dropped: the listeners take the geometry
        /// drawn from <see cref="Points"/>.</summary>
        public event EventHandler Validated;

        /// <summary>Validates the drawing (the user's validate key or the host's command): when its points make a valid
        /// geometry, tells the listeners and starts a new drawing. False when the drawing is not valid (it is kept).</summary>
        public bool Validate()
        {
            if (!IsValid)
                return false;
            Validated?.Invoke(this, EventArgs.Empty);
            _points.Clear();
            OnUpdated();
            return true;
        }

        /// <summary>Drops every point.</summary>
        public void CancelAll()
        {
            if (_points.Count == 0)
                return;
            _points.Clear();
            OnUpdated();
        }

        private void OnUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(PointCount));
            OnPropertyChanged(nameof(IsCancelPossible));
            OnPropertyChanged(nameof(IsValid));
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>The ring of the points drawn (closed), as a polygon of that system.</summary>
        protected NetTopologySuite.Geometries.Polygon Ring()
        {
            var coordinates = new List<NetTopologySuite.Geometries.Coordinate>();
            foreach (Point2d point in _points)
                coordinates.Add(new NetTopologySuite.Geometries.Coordinate(point.X, point.Y));
            coordinates.Add(coordinates[0].Copy());
            return new NetTopologySuite.Geometries.GeometryFactory().CreatePolygon(coordinates.ToArray());
        }
    }

    /// <summary>Draws a line: valid from two points, crossing itself only where allowed.</summary>
    public class ToolLine : ToolPointsCreation
    {
        public ToolLine(ToolManager toolManager) : base(toolManager)
        {
        }

        /// <summary>Whether the line may cross itself.</summary>
        public bool AllowSelfIntersects { get; set; }

        public override bool IsValid
        {
            get
            {
                if (PointCount < 2)
                    return false;
                if (AllowSelfIntersects)
                    return true;
                var coordinates = new List<NetTopologySuite.Geometries.Coordinate>();
                foreach (Point2d point in Points)
                    coordinates.Add(new NetTopologySuite.Geometries.Coordinate(point.X, point.Y));
                return new NetTopologySuite.Geometries.GeometryFactory().CreateLineString(coordinates.ToArray()).IsSimple;
            }
        }
    }

    /// <summary>Draws a polygon: valid from three points whose ring does not cross itself.</summary>
    public class ToolPolygon : ToolPointsCreation
    {
        public ToolPolygon(ToolManager toolManager) : base(toolManager)
        {
        }

        public override bool IsValid => PointCount >= 3 && Ring().IsValid;
    }

    /// <summary>Draws a hole in a polygon: valid from three points whose ring does not cross itself.</summary>
    public class ToolHole : ToolPointsCreation
    {
        public ToolHole(ToolManager toolManager) : base(toolManager)
        {
        }

        public override bool IsValid => PointCount >= 3 && Ring().IsValid;
    }
}
