// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.Measure.ToolMeasure: the tool measuring the distances
// and surfaces the user draws on the map, point after point; its labels show the lengths and the surface in the texts the
// screen gives.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Tools.Measure
{
    public class ToolMeasure : Tool, INotifyPropertyChanged
    {
        private readonly List<Point2d> _points = new List<Point2d>();
        private Func<double, string> _areaText;
        private Func<double, string> _lengthText;

        public event PropertyChangedEventHandler PropertyChanged;

        public Keys CancelKey { get; set; }

        public Keys CancelAllKey { get; set; }

        /// <summary>The label styles of the measure's total, of the length following the line, of the surface and of the
        /// two sides of the surface's closing line.</summary>
        public Guid LabelStyleId { get; set; }

        public Guid LineFollowerLabelStyleId { get; set; }

        public Guid SurfaceLabelStyleId { get; set; }

        public Guid SurfaceLeftLineLabelStyleId { get; set; }

        public Guid SurfaceRightLineLabelStyleId { get; set; }

        /// <summary>The points measured, in order.</summary>
        public IReadOnlyList<Point2d> Points => _points;

        /// <summary>Whether a point can be taken back.</summary>
        public bool IsCancelPossible => _points.Count > 0;

        /// <summary>The length of the line through the points.</summary>
        public double Length
        {
            get
            {
                double length = 0;
                for (int i = 1; i < _points.Count; i++)
                {
                    double dx = _points[i].X - _points[i - 1].X;
                    double dy = _points[i].Y - _points[i - 1].Y;
                    length += System.Math.Sqrt(dx * dx + dy * dy);
                }
                return length;
            }
        }

        /// <summary>The surface of the polygon the points close (0 under three points).</summary>
        public double Area
        {
            get
            {
                if (_points.Count < 3)
                    return 0;
                double twice = 0;
                for (int i = 0; i < _points.Count; i++)
                {
                    Point2d a = _points[i];
                    Point2d b = _points[(i + 1) % _points.Count];
                    twice += a.X * b.Y - b.X * a.Y;
                }
                return System.Math.Abs(twice) / 2;
            }
        }

        /// <summary>The text of the length label (the screen's format); the length's own text when none is given.</summary>
        public string LengthText => _lengthText != null ? _lengthText(Length) : Length.ToString(System.Globalization.CultureInfo.CurrentCulture);

        /// <summary>The text of the surface label.</summary>
        public string AreaText => _areaText != null ? _areaText(Area) : Area.ToString(System.Globalization.CultureInfo.CurrentCulture);

        public void SetLabelTextAreaGetter(Func<double, string> getter) => _areaText = getter;

        public void SetLabelTextLengthGetter(Func<double, string> getter) => _lengthText = getter;

        /// <summary>Adds a point to the measure (the user's click).</summary>
        public void AddPoint(Point2d point)
        {
            _points.Add(point);
            OnChanged();
        }

        /// <summary>Takes the last point back.</summary>
        public void Cancel()
        {
            if (_points.Count == 0)
                return;
            _points.RemoveAt(_points.Count - 1);
            OnChanged();
        }

        /// <summary>Drops every point.</summary>
        public void CancelAll()
        {
            if (_points.Count == 0)
                return;
            _points.Clear();
            OnChanged();
        }

        private void OnChanged()
        {
            foreach (string name in new[] { nameof(Points), nameof(Length), nameof(Area), nameof(IsCancelPossible) })
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
