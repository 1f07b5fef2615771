// Stand-in for the maker's framework class Lanlavik.IC.Core.SheetRef: a sheet (layer) of a drawn map, the objects on
// it and the search of those in a rectangle.
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core
{
    public class SheetRef
    {
        private readonly List<GeoObject> _objects = new List<GeoObject>();

        public SheetRef(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public IReadOnlyList<GeoObject> Objects => _objects;

        public void AddRange(IEnumerable<GeoObject> objects)
        {
            _objects.AddRange(objects);
        }

        /// <summary>The box around every object of the sheet (an empty box when it has none).</summary>
        public Bounding Bounding
        {
            get
            {
                var envelope = new Envelope();
                foreach (GeoObject geoObject in _objects.Where(item => item.Geometry?.Geometry != null))
                {
                    envelope.ExpandToInclude(geoObject.Geometry.Geometry.EnvelopeInternal);
                }
                return new Bounding(envelope.IsNull
                    ? new Rectangle2d()
                    : new Rectangle2d { Left = envelope.MinX, Bottom = envelope.MinY, Right = envelope.MaxX, Top = envelope.MaxY });
            }
        }

        /// <summary>The objects whose geometry meets the rectangle.</summary>
        public IEnumerable<GeoObject> Search(Rectangle2d extent, GeometryOrder order)
        {
            Geometry box = new GeometryFactory().ToGeometry(new Envelope(extent.Left, extent.Right, extent.Bottom, extent.Top));
            return _objects.Where(item => item.Geometry?.Geometry != null && item.Geometry.Geometry.Intersects(box));
        }
    }

    /// <summary>The sheets of a drawn map.</summary>
    public class SheetRefCollection : List<SheetRef>
    {
        public SheetRef Add(Guid id)
        {
            var sheet = new SheetRef(id);
            Add(sheet);
            return sheet;
        }
    }
}
