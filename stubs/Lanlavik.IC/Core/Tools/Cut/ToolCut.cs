// Stand-in for the maker's framework classes of Lanlavik.IC.Core.Tools.Cut: the cut tools of the polygons selected on the
// active sheet. ToolCutLine splits them along the line the user draws; ToolCutBand cuts off the band of the given width
// along the edge the user follows. Pieces under the area threshold are left out; Validate writes the first piece of each
// polygon back in its place and adds the others as new geometries. The labels of the pieces come from the screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;

namespace Lanlavik.IC.Core.Tools.Cut
{
    /// <summary>What the cut tools share: the line drawn, the pieces it makes, taking points back, and the writing.</summary>
    public abstract class ToolCutBase : Tool, INotifyPropertyChanged
    {
        private readonly MapEngineRef _content;
        private readonly List<Point2d> _points = new List<Point2d>();
        private Func<double, int, Label> _labelGetter;

        protected ToolCutBase(MapEngineRef content)
        {
            _content = content;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised each time the line drawn changes.</summary>
        public event EventHandler Updated;

        public Keys CancelKey { get; set; }

        public Keys CancelAllKey { get; set; }

        public Keys ValidateKey { get; set; }

        /// <summary>The smallest area of a piece kept (map units).</summary>
        public double AreaMinTreshold { get; set; }

        /// <summary>The points of the line drawn.</summary>
        public IReadOnlyList<Point2d> Points => _points;

        public bool IsCancelPossible => _points.Count > 0;

        /// <summary>Whether the line cuts at least one selected polygon into two pieces or more.</summary>
        public bool IsValid => GetCuts().Any(item => item.Pieces.Count > 1);

        /// <summary>The label of the piece of that area and rank (the screen's texts).</summary>
        public void SetLabelGetter(Func<double, int, Label> getter) => _labelGetter = getter;

        /// <summary>The label of a piece, from the screen's getter (none without one).</summary>
        public Label GetLabel(double area, int index) => _labelGetter?.Invoke(area, index);

        /// <summary>Adds a point to the line (the user's click).</summary>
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

        /// <summary>Drops the line.</summary>
        public void CancelAll()
        {
            if (_points.Count == 0)
                return;
            _points.Clear();
            OnChanged();
        }

        /// <summary>Writes the pieces: the first in the place of its polygon, the others as new geometries.</summary>
        public void Validate()
        {
            SheetRef sheet = _content.Map.ActiveSheet;
            if (sheet == null)
                return;
            var modified = new List<Guid>();
            var created = new List<Guid>();
            foreach ((GeometryRef source, List<Geometry> pieces) in GetCuts().Where(item => item.Pieces.Count > 1).Select(item => (item.Source, item.Pieces)))
            {
                string srsId = source.Geometry.SrsId;
                GeoObject first = source.Get();
                first.Geometry = new GeometryBase(pieces[0], srsId);
                sheet.Add(first);
                modified.Add(source.Id);
                foreach (Geometry piece in pieces.Skip(1))
                {
                    var geoObject = new GeoObject(Guid.NewGuid(), new GeometryBase(piece, srsId), source.IdAspect);
                    sheet.Add(geoObject);
                    created.Add(geoObject.Id);
                }
            }
            _points.Clear();
            if (modified.Count > 0)
                OnModified(sheet.Id, modified);
            if (created.Count > 0)
                OnCreated(sheet.Id, created);
            OnChanged();
        }

        /// <summary>The pieces of one polygon, the line drawn given (two points at least).</summary>
        protected abstract List<Geometry> Cut(Geometry polygon, LineString line);

        private IEnumerable<(GeometryRef Source, List<Geometry> Pieces)> GetCuts()
        {
            if (_points.Count < 2)
                yield break;
            var factory = new GeometryFactory();
            LineString line = factory.CreateLineString(_points.Select(item => new Coordinate(item.X, item.Y)).ToArray());
            foreach ((GeometryRef geometry, Geometry polygon) in GetSelected())
            {
                List<Geometry> pieces = Cut(polygon, line).Where(item => item.Area >= AreaMinTreshold).ToList();
                yield return (geometry, pieces);
            }
        }

        /// <summary>The polygons selected on the active sheet.</summary>
        protected IEnumerable<Geometry> GetSelectedPolygons() => GetSelected().Select(item => item.Polygon);

        private IEnumerable<(GeometryRef Source, Geometry Polygon)> GetSelected()
        {
            SheetRef sheet = _content.Map.ActiveSheet;
            if (sheet == null)
                yield break;
            foreach (GeometryRef geometry in _content.Selection.Where(item => sheet.Contains(item.Id)))
            {
                Geometry polygon = geometry.Geometry?.Geometry;
                if (polygon is not NetTopologySuite.Geometries.Polygon && polygon is not NetTopologySuite.Geometries.MultiPolygon)
                    continue;
                yield return (geometry, polygon);
            }
        }

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        protected virtual void OnChanged()
        {
            Updated?.Invoke(this, EventArgs.Empty);
            foreach (string name in new[] { nameof(Points), nameof(IsCancelPossible), nameof(IsValid) })
                OnPropertyChanged(name);
        }
    }

    /// <summary>Splits the selected polygons along the line drawn.</summary>
    public class ToolCutLine : ToolCutBase
    {
        public ToolCutLine(MapEngineRef content) : base(content)
        {
        }

        protected override List<Geometry> Cut(Geometry polygon, LineString line)
        {
            var polygonizer = new Polygonizer();
            polygonizer.Add(polygon.Boundary.Union(line));
            return polygonizer.GetPolygons().Where(piece => polygon.Contains(piece.InteriorPoint)).ToList();
        }
    }

    /// <summary>Cuts off the band of the given width along the edge the user follows, from a first point to a second one
    /// (or along the whole outline). The width can be given, or the area of the band, from which the width is found.</summary>
    public class ToolCutBand : ToolCutBase
    {
        /// <summary>Where the user stands: the two points of the edge to pick, then the band drawn (along the edge or the
        /// whole outline, and just after its side was switched).</summary>
        public enum States
        {
            SelectFirstPoint,
            SelectSecondPoint,
            Close,
            Unclose,
            ChangeClockwiseAndClose
        }

        private double _distance;
        private bool _clockwiseEdge;
        private bool _sideSwitched;

        public ToolCutBand(MapEngineRef content) : base(content)
        {
        }

        /// <summary>The width of the band (map units).</summary>
        public double Distance
        {
            get => _distance;
            set
            {
                if (_distance == value)
                    return;
                _distance = value;
                OnPropertyChanged(nameof(Distance));
                OnPropertyChanged(nameof(AreaMain));
            }
        }

        /// <summary>The area of the band (map units); set, the width that gives it is found (by halving, up to the
        /// width that takes the whole polygon).</summary>
        public double AreaMain
        {
            get => BandArea(_distance);
            set
            {
                double low = 0, high = Math.Sqrt(Math.Max(GetSelectedArea(), 0d)) + 1d;
                if (value <= 0 || high <= 1d)
                {
                    Distance = 0;
                    return;
                }
                for (int i = 0; i < 50 && high - low > 1e-6; i++)
                {
                    double middle = (low + high) / 2;
                    if (BandArea(middle) < value)
                        low = middle;
                    else
                        high = middle;
                }
                Distance = (low + high) / 2;
            }
        }

        /// <summary>Whether the band lies on the clockwise side of the edge followed (its right), else on its left.</summary>
        public bool ClockwiseEdge
        {
            get => _clockwiseEdge;
            set
            {
                if (_clockwiseEdge == value)
                    return;
                _clockwiseEdge = value;
                _sideSwitched = Points.Count >= 2;
                OnPropertyChanged(nameof(ClockwiseEdge));
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(AreaMain));
            }
        }

        /// <summary>Whether the band follows the whole outline of the polygon rather than the edge drawn.</summary>
        public bool WholeOutline { get; set; }

        /// <summary>Where the user stands, from the points given.</summary>
        public States State
        {
            get
            {
                if (Points.Count == 0)
                    return States.SelectFirstPoint;
                if (Points.Count == 1)
                    return States.SelectSecondPoint;
                if (_sideSwitched)
                    return States.ChangeClockwiseAndClose;
                return WholeOutline ? States.Close : States.Unclose;
            }
        }

        protected override void OnChanged()
        {
            _sideSwitched = false;
            base.OnChanged();
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(AreaMain));
        }

        protected override List<Geometry> Cut(Geometry polygon, LineString line) => Cut(polygon, line, _distance);

        private List<Geometry> Cut(Geometry polygon, LineString line, double width)
        {
            if (width <= 0)
                return new List<Geometry> { polygon };
            Geometry band = GetBand(polygon, line, width);
            Geometry rest = polygon.Difference(band);
            return new[] { rest, band }.Where(item => !item.IsEmpty).ToList();
        }

        private Geometry GetBand(Geometry polygon, LineString line, double width)
        {
            return WholeOutline
                ? polygon.Difference(polygon.Buffer(-width))
                : polygon.Intersection(NetTopologySuite.Operation.Buffer.BufferOp.Buffer(line, ClockwiseEdge ? -width : width, new NetTopologySuite.Operation.Buffer.BufferParameters { IsSingleSided = true, EndCapStyle = NetTopologySuite.Operation.Buffer.EndCapStyle.Flat }));
        }

        /// <summary>The area of the bands of that width in the selected polygons (0 before two points).</summary>
        private double BandArea(double width)
        {
            if (width <= 0 || Points.Count < 2)
                return 0;
            LineString line = new GeometryFactory().CreateLineString(Points.Select(item => new Coordinate(item.X, item.Y)).ToArray());
            return GetSelectedPolygons().Sum(polygon => GetBand(polygon, line, width).Area);
        }

        private double GetSelectedArea() => GetSelectedPolygons().Sum(polygon => polygon.Area);
    }
}
