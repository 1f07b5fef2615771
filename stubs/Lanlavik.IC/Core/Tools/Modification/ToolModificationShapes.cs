// Stand-ins for the maker's framework classes Lanlavik.IC.Core.Tools.Modification.ToolModificationCircle, -Square and
// -Parallelogram: the edit of a drawn circle, square or parallelogram through its measures (radius, width, sides, angles
// in radians) around its centre, and the handle the pointer is over.
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Tools.Modification
{
    /// <summary>A shape edited through its measures around a centre: each change of a measure remakes its polygon.</summary>
    public abstract class ToolModificationShape : ToolModificationGeometry
    {
        private double _centreX;
        private double _centreY;

        protected ToolModificationShape(string srsId)
        {
            SrsId = srsId;
        }

        public string SrsId { get; }

        /// <summary>Whether the shape has been placed on the map (it has no polygon before).</summary>
        public bool IsPlaced { get; private set; }

        /// <summary>Places (or moves) the shape's centre.</summary>
        public void Place(double x, double y)
        {
            _centreX = x;
            _centreY = y;
            IsPlaced = true;
            Update();
        }

        /// <summary>Takes the shape off the map.</summary>
        public void Unplace()
        {
            IsPlaced = false;
            SetCurrent(null);
        }

        /// <summary>The surface of the shape, from its measures.</summary>
        public abstract double Area { get; }

        /// <summary>The corners of the shape around the origin, before they are moved to the centre.</summary>
        protected abstract IEnumerable<(double X, double Y)> Corners();

        protected virtual GeometryBase MakeGeometry(NetTopologySuite.Geometries.Polygon polygon) => new GeometryBase(polygon, SrsId);

        /// <summary>Remakes the polygon after a measure changed.</summary>
        protected void Update()
        {
            if (!IsPlaced)
                return;
            var coordinates = new List<Coordinate>();
            foreach ((double x, double y) in Corners())
                coordinates.Add(new Coordinate(_centreX + x, _centreY + y));
            coordinates.Add(coordinates[0].Copy());
            SetCurrent(MakeGeometry(new GeometryFactory().CreatePolygon(coordinates.ToArray())));
        }

        protected static (double X, double Y) Rotate(double x, double y, double angle) =>
            (x * Math.Cos(angle) - y * Math.Sin(angle), x * Math.Sin(angle) + y * Math.Cos(angle));
    }

    public class ToolModificationCircle : ToolModificationShape
    {
        /// <summary>How many sides the drawn circle has.</summary>
        private const int Sides = 64;

        private double _radius;

        public enum Zones
        {
            None,
            Pos,
            Radius
        }

        public ToolModificationCircle(string srsId) : base(srsId)
        {
        }

        public double Radius
        {
            get => _radius;
            set
            {
                _radius = value;
                Update();
                OnPropertyChanged(nameof(Radius));
            }
        }

        public override double Area => Math.PI * _radius * _radius;

        protected override IEnumerable<(double X, double Y)> Corners()
        {
            for (int i = 0; i < Sides; i++)
                yield return (_radius * Math.Cos(2 * Math.PI * i / Sides), _radius * Math.Sin(2 * Math.PI * i / Sides));
        }
    }

    public class ToolModificationSquare : ToolModificationShape
    {
        private double _width;
        private double _angle;

        public enum Zones
        {
            None,
            Move,
            WidthHandler,
            AngleWidthHandler,
            AngleHandler,
            AngleOppositeHandler
        }

        public ToolModificationSquare(string srsId) : base(srsId)
        {
        }

        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                Update();
                OnPropertyChanged(nameof(Width));
            }
        }

        /// <summary>The angle of the square's sides to the X axis, in radians.</summary>
        public double Angle
        {
            get => _angle;
            set
            {
                _angle = value;
                Update();
            }
        }

        public override double Area => _width * _width;

        protected override IEnumerable<(double X, double Y)> Corners()
        {
            double half = _width / 2;
            yield return Rotate(-half, -half, _angle);
            yield return Rotate(half, -half, _angle);
            yield return Rotate(half, half, _angle);
            yield return Rotate(-half, half, _angle);
        }
    }

    public class ToolModificationParallelogram : ToolModificationShape
    {
        private double _lengthA;
        private double _lengthB;
        private double _angle;
        private double _angleABC = Math.PI / 2;

        public enum Zones
        {
            None,
            Move,
            LengthAHandler,
            LengthBHandler,
            AngleHandler,
            AngleABCHandler
        }

        public ToolModificationParallelogram(string srsId) : base(srsId)
        {
        }

        /// <summary>The length of the side A-B.</summary>
        public double LengthA
        {
            get => _lengthA;
            set
            {
                _lengthA = value;
                Update();
                OnPropertyChanged(nameof(LengthA));
            }
        }

        /// <summary>The length of the side B-C.</summary>
        public double LengthB
        {
            get => _lengthB;
            set
            {
                _lengthB = value;
                Update();
                OnPropertyChanged(nameof(LengthB));
            }
        }

        /// <summary>The angle of the side A-B to the X axis, in radians.</summary>
        public double Angle
        {
            get => _angle;
            set
            {
                _angle = value;
                Update();
            }
        }

        /// <summary>The angle at B between its two sides, in radians (a right angle gives a rectangle).</summary>
        public double AngleABC
        {
            get => _angleABC;
            set
            {
                _angleABC = value;
                Update();
            }
        }

        /// <summary>Whether the angle at B may not change while the shape is edited.</summary>
        public bool AngleABCFixed { get; set; }

        public override double Area => _lengthA * _lengthB * Math.Sin(_angleABC);

        protected override GeometryBase MakeGeometry(NetTopologySuite.Geometries.Polygon polygon) => new Parallelogram(polygon, SrsId);

        protected override IEnumerable<(double X, double Y)> Corners()
        {
            // A at the origin, B along the angle, C and D from B's side turned by the angle at B; centred afterwards.
            double bx = _lengthA, by = 0;
            double cx = bx - _lengthB * Math.Cos(_angleABC), cy = _lengthB * Math.Sin(_angleABC);
            double dx = cx - bx, dy = cy;
            double mx = (bx + dx) / 2, my = (by + dy) / 2;
            yield return Rotate(-mx, -my, _angle);
            yield return Rotate(bx - mx, by - my, _angle);
            yield return Rotate(cx - mx, cy - my, _angle);
            yield return Rotate(dx - mx, dy - my, _angle);
        }
    }
}
