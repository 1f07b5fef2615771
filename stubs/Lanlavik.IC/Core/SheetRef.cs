// Stand-in for the maker's framework class Lanlavik.IC.Core.SheetRef: a sheet of a map, the geometries it holds by id,
// in the order they were added (which is also the order they are drawn in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core
{
    public class SheetRef : IEnumerable<GeometryRef>
    {
        private readonly Dictionary<Guid, GeometryRef> _geometries = new Dictionary<Guid, GeometryRef>();
        private readonly List<Guid> _order = new List<Guid>();

        public SheetRef(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public bool IsVisible { get; set; } = true;

        /// <summary>How opaque the sheet is drawn, 0 (not seen) to 255 (opaque).</summary>
        public byte Opacity { get; set; } = 255;

        /// <summary>The scales between which the sheet is drawn; null where it has no bound.</summary>
        public int? MinScale { get; set; }

        public int? MaxScale { get; set; }

        /// <summary>The aspect the sheet's objects naming none are drawn with; empty for none.</summary>
        public Guid IdAspect { get; set; }

        /// <summary>An aspect drawn over the whole sheet (its objects' own aspects under it); null when none.</summary>
        public AspectOverRef AspectOver { get; set; }

        /// <summary>The source that feeds a virtual sheet zone by zone; null for a sheet holding its geometries.</summary>
        public Lanlavik.IC.Core.VirtualSheets.VirtualSheetSource VirtualSource { get; set; }

        public int Count => _order.Count;

        /// <summary>Whether the objects are drawn in the order they were added, whatever their kinds.</summary>
        public bool DisplayKeepObjectOrder { get; set; }

        /// <summary>Whether the sheet is a back sheet (drawn under the others, as a background).</summary>
        public bool BackSheet { get; set; }

        /// <summary>Ids of the label styles whose labels the sheet draws.</summary>
        public HashSet<Guid> VisibleLabelStyles { get; } = new HashSet<Guid>();

        /// <summary>Adds the object, or replaces the one of the same id.</summary>
        public GeometryRef Add(GeoObject geoObject)
        {
            var geometryRef = new GeometryRef(geoObject);
            if (!_geometries.ContainsKey(geoObject.Id))
                _order.Add(geoObject.Id);
            _geometries[geoObject.Id] = geometryRef;
            return geometryRef;
        }

        public void AddRange(IEnumerable<GeoObject> geoObjects)
        {
            foreach (GeoObject geoObject in geoObjects)
                Add(geoObject);
        }

        /// <summary>The geometry of that id; null when the sheet has none.</summary>
        public GeometryRef Get(Guid id) => _geometries.TryGetValue(id, out GeometryRef geometryRef) ? geometryRef : null;

        public bool Contains(Guid id) => _geometries.ContainsKey(id);

        /// <summary>Takes the geometries of those ids out; the ids the sheet does not hold are passed over.</summary>
        public void Remove(IEnumerable<Guid> ids)
        {
            foreach (Guid id in ids.ToList())
            {
                if (_geometries.Remove(id))
                    _order.Remove(id);
            }
        }

        /// <summary>Takes those geometries out of the sheet.</summary>
        public void RemoveRange(IEnumerable<GeometryRef> geometries) => Remove(geometries.Select(geometry => geometry.Id).ToList());

        public void Clear()
        {
            _geometries.Clear();
            _order.Clear();
        }

        /// <summary>Moves those geometries (in their drawing order) to that place of the order, 0 the first drawn.</summary>
        public void MoveInOrder(IEnumerable<Guid> ids, int index)
        {
            List<Guid> moved = _order.Intersect(ids).ToList();
            _order.RemoveAll(moved.Contains);
            _order.InsertRange(Math.Min(Math.Max(index, 0), _order.Count), moved);
        }

        /// <summary>Moves those geometries (in their drawing order) just before the reference one.</summary>
        public void MoveInOrder(IEnumerable<Guid> ids, Guid referenceId)
        {
            List<Guid> moved = _order.Intersect(ids).Where(id => id != referenceId).ToList();
            _order.RemoveAll(moved.Contains);
            _order.InsertRange(_order.IndexOf(referenceId), moved);
        }

        public IEnumerable<GeometryRef> GetGeometries(GeometryOrder order)
        {
            IEnumerable<GeometryRef> geometries = _order.Select(id => _geometries[id]);
            return order == GeometryOrder.Top ? geometries.Reverse() : order == GeometryOrder.ById ? geometries.OrderBy(item => item.Id) : geometries;
        }

        /// <summary>The box around every geometry of the sheet (an empty box when it has none).</summary>
        public Bounding Bounding
        {
            get
            {
                var envelope = new Envelope();
                foreach (GeometryRef geometryRef in this.Where(item => item.Geometry?.Geometry != null))
                {
                    envelope.ExpandToInclude(geometryRef.Geometry.Geometry.EnvelopeInternal);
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
            return GetGeometries(order).Where(item => item.Geometry?.Geometry != null && item.Geometry.Geometry.Intersects(box)).Select(item => item.Get());
        }

        public IEnumerator<GeometryRef> GetEnumerator() => GetGeometries(GeometryOrder.StorageId).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
