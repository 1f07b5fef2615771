// Stand-in for the maker's framework class Lanlavik.IC.Common.Collections.RTrees.RTree<T>: values indexed by their
// bounding rectangle, found by the rectangles they intersect (handed on to NetTopologySuite's STR tree).
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;

namespace Lanlavik.IC.Common.Collections.RTrees
{
    public class RTree<T>
    {
        private STRtree<Item> _tree = new STRtree<Item>();

        /// <summary>A value and its rectangle.</summary>
        public class Item
        {
            public Item(Rectangle2d rect, T value)
            {
                Rect = rect;
                Value = value;
            }

            public Rectangle2d Rect { get; }

            public T Value { get; }
        }

        /// <summary>Empties the tree.</summary>
        public void Clear()
        {
            _tree = new STRtree<Item>();
            Count = 0;
        }

        /// <summary>How many values the tree holds.</summary>
        public int Count { get; private set; }

        /// <summary>Adds a value under its rectangle.</summary>
        public void Add(Rectangle2d rect, T value)
        {
            _tree.Insert(ToEnvelope(rect), new Item(rect, value));
            Count++;
        }

        /// <summary>Replaces the content of the tree by these items.</summary>
        public void Reset(IEnumerable<Item> items)
        {
            Clear();
            foreach (Item item in items)
            {
                _tree.Insert(ToEnvelope(item.Rect), item);
                Count++;
            }
        }

        /// <summary>The items whose rectangle intersects the given one (edges touching count).</summary>
        public IEnumerable<Item> Find(Rectangle2d rect)
        {
            Envelope envelope = ToEnvelope(rect);
            return _tree.Query(envelope);
        }

        private static Envelope ToEnvelope(Rectangle2d rect) => new Envelope(rect.Left, rect.Right, rect.Bottom, rect.Top);
    }
}
