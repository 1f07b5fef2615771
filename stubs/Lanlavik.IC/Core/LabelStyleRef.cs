// Stand-in for the maker's framework class Lanlavik.IC.Core.LabelStyleRef and its collection: a style the labels of map
// objects are drawn in, the renderer drawing them (by number) with its attributes (Tag), how their size is set, when they
// are shown and where they are placed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Core
{
    /// <summary>How the size of a label is set.</summary>
    public enum LabelSizeMode
    {
        /// <summary>The size given, whatever the object.</summary>
        Fixed,
        /// <summary>The size given, made smaller when the label does not fit in its object.</summary>
        Fit
    }

    /// <summary>When labels are shown.</summary>
    public enum LabelVisibility
    {
        /// <summary>Not shown.</summary>
        None,
        /// <summary>Shown where they do not overlap other labels.</summary>
        Normal,
        /// <summary>Shown wherever they are placed, overlapping or not.</summary>
        Free,
        /// <summary>Shown where the map finds room for them (the <see cref="Normal"/> showing).</summary>
        AutomaticDisplay = Normal
    }

    /// <summary>Places a label on its object.</summary>
    public interface ILabelLocater
    {
        /// <summary>Where the label of the object goes (map coordinates).</summary>
        Lanlavik.IC.Common.Point2d Locate(GeoObject geoObject);
    }

    public class LabelStyleRef
    {
        public LabelStyleRef(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        /// <summary>Number of the renderer drawing the labels.</summary>
        public int IdRenderer { get; set; }

        public LabelSizeMode SizeMode { get; set; }

        public LabelVisibility Visibility { get; set; } = LabelVisibility.Normal;

        /// <summary>The size of the labels (the font's, in millimetres).</summary>
        public double Size { get; set; }

        /// <summary>The renderer's attributes.</summary>
        public object Tag { get; set; }

        /// <summary>What places the labels on their objects; null: the middle of the object.</summary>
        public ILabelLocater Locater { get; set; }

        /// <summary>How far above its point the label is drawn (millimetres; to clear a point's icon).</summary>
        public double OffsetY { get; set; }
    }

    public class LabelStyleRefCollection : IEnumerable<LabelStyleRef>
    {
        private readonly Dictionary<Guid, LabelStyleRef> _styles = new Dictionary<Guid, LabelStyleRef>();

        public int Count => _styles.Count;

        /// <summary>A new style of that id (replacing the one it had).</summary>
        public LabelStyleRef Add(Guid id)
        {
            var style = new LabelStyleRef(id);
            _styles[id] = style;
            return style;
        }

        /// <summary>The style of that id; null when there is none.</summary>
        public LabelStyleRef Get(Guid id) => _styles.TryGetValue(id, out LabelStyleRef style) ? style : null;

        public bool Contains(Guid id) => _styles.ContainsKey(id);

        public bool Remove(Guid id) => _styles.Remove(id);

        public IEnumerator<LabelStyleRef> GetEnumerator() => _styles.Values.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The images of a map engine by id; each is a copy of the bitmap given, released when replaced or taken out.</summary>
    public class ImageRefCollection
    {
        private readonly Dictionary<string, System.Drawing.Bitmap> _images = new Dictionary<string, System.Drawing.Bitmap>();

        public void Add(string id, System.Drawing.Bitmap bitmap)
        {
            if (_images.TryGetValue(id, out System.Drawing.Bitmap old))
                old.Dispose();
            _images[id] = new System.Drawing.Bitmap(bitmap);
        }

        /// <summary>The image of that id; null when there is none.</summary>
        public System.Drawing.Bitmap Get(string id) => _images.TryGetValue(id, out System.Drawing.Bitmap image) ? image : null;

        public bool Contains(string id) => _images.ContainsKey(id);

        /// <summary>The ids of the images held.</summary>
        public IEnumerable<string> Ids => _images.Keys;

        public bool Remove(string id)
        {
            if (!_images.TryGetValue(id, out System.Drawing.Bitmap image))
                return false;
            image.Dispose();
            return _images.Remove(id);
        }
    }
}
