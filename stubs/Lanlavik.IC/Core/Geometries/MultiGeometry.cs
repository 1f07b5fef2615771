// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.MultiGeometry: a collection of simple geometries
// (points, lines, surfaces) taken as one geometry; its geometry follows the members as they are added or taken out.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries
{
    public class MultiGeometry : GeometryBase
    {
        /// <summary>An empty collection in that system.</summary>
        public MultiGeometry(string srsId) : base(GeometryCollection.Empty, srsId)
        {
            Geometries = new GeometryList(this);
        }

        /// <summary>The collection of the parts of that geometry.</summary>
        public MultiGeometry(GeometryCollection collection, string srsId) : this(srsId)
        {
            Geometries.AddRange(new GeometryBase(collection, srsId).AsCollectionables());
        }

        /// <summary>The members of the collection.</summary>
        public GeometryList Geometries { get; }

        public override IEnumerable<CollectionableGeometryBase> AsCollectionables() => Geometries.SelectMany(item => item.AsCollectionables()).ToList();

        /// <summary>The members of a collection; changing them makes the collection's geometry anew.</summary>
        public class GeometryList : Collection<CollectionableGeometryBase>
        {
            private readonly MultiGeometry _owner;

            internal GeometryList(MultiGeometry owner)
            {
                _owner = owner;
            }

            public void AddRange(IEnumerable<CollectionableGeometryBase> geometries)
            {
                foreach (CollectionableGeometryBase geometry in geometries.ToList())
                    Items.Add(geometry);
                Build();
            }

            protected override void InsertItem(int index, CollectionableGeometryBase item)
            {
                base.InsertItem(index, item);
                Build();
            }

            protected override void SetItem(int index, CollectionableGeometryBase item)
            {
                base.SetItem(index, item);
                Build();
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                Build();
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                Build();
            }

            private void Build()
            {
                Geometry[] parts = Items.Where(item => item?.Geometry != null).Select(item => item.Geometry).ToArray();
                _owner.Geometry = new GeometryFactory().BuildGeometry(parts);
                if (_owner.Geometry is not GeometryCollection)
                    _owner.Geometry = new GeometryFactory().CreateGeometryCollection(parts);
            }
        }
    }
}
