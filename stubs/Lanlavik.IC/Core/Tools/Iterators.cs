// Stand-in for the maker's framework iterators of Lanlavik.IC.Core.Tools: walk the sheets of a map (GetSheetIterator, with
// a sheet filter such as AllSheets), the geometries of sheets (GetGeometryIterator, with a geometry filter such as
// WholeSheets) and aspects (GetAspectIterator), reading and changing the current one; AspectIterator.Copy gives an aspect
// the look of another.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Core.Tools
{
    /// <summary>Which sheets a sheet iterator walks.</summary>
    public abstract class SheetFilter
    {
        internal abstract bool Accepts(SheetRef sheet);
    }

    /// <summary>Every sheet of the map, in the drawing order.</summary>
    public class AllSheets : SheetFilter
    {
        internal override bool Accepts(SheetRef sheet) => true;
    }

    /// <summary>Which geometries a geometry iterator walks.</summary>
    public abstract class GeometryFilter
    {
        internal abstract IEnumerable<GeometryRef> Select(Map map);
    }

    /// <summary>Every geometry of those sheets, sheet after sheet, in their drawing order.</summary>
    public class WholeSheets : GeometryFilter
    {
        private readonly Guid[] _sheetIds;

        public WholeSheets(params Guid[] sheetIds)
        {
            _sheetIds = sheetIds;
        }

        internal override IEnumerable<GeometryRef> Select(Map map) =>
            _sheetIds.Select(map.Sheets.Get).Where(sheet => sheet != null).SelectMany(sheet => sheet.GetGeometries(GeometryOrder.ByDrawIndex));
    }

    /// <summary>The ids of the label styles whose labels a sheet draws.</summary>
    public class LabelStyleIdCollection
    {
        private readonly HashSet<Guid> _ids;

        internal LabelStyleIdCollection(HashSet<Guid> ids)
        {
            _ids = ids;
        }

        /// <summary>Adds the label styles of another sheet.</summary>
        public void Add(LabelStyleIdCollection other) => _ids.UnionWith(other._ids);
    }

    /// <summary>Walks sheets; its properties are the current sheet's.</summary>
    public class SheetIterator : IDisposable
    {
        private readonly IEnumerator<SheetRef> _sheets;

        internal SheetIterator(IEnumerable<SheetRef> sheets)
        {
            _sheets = sheets.ToList().GetEnumerator();
        }

        private SheetRef Current => _sheets.Current ?? throw new InvalidOperationException("The iterator is not on a sheet.");

        public bool MoveNext() => _sheets.MoveNext();

        public Guid Id => Current.Id;

        public byte Opacity
        {
            get => Current.Opacity;
            set => Current.Opacity = value;
        }

        public int? ScaleMin
        {
            get => Current.MinScale;
            set => Current.MinScale = value;
        }

        public int? ScaleMax
        {
            get => Current.MaxScale;
            set => Current.MaxScale = value;
        }

        public bool DisplayKeepObjectOrder
        {
            get => Current.DisplayKeepObjectOrder;
            set => Current.DisplayKeepObjectOrder = value;
        }

        public bool BackSheet
        {
            get => Current.BackSheet;
            set => Current.BackSheet = value;
        }

        public bool Visible
        {
            get => Current.IsVisible;
            set => Current.IsVisible = value;
        }

        public LabelStyleIdCollection VisibleLabelStyles => new LabelStyleIdCollection(Current.VisibleLabelStyles);

        /// <summary>The aspect the sheet's objects naming none are drawn with.</summary>
        public Guid AspectRef
        {
            get => Current.IdAspect;
            set => Current.IdAspect = value;
        }

        public void Dispose() => _sheets.Dispose();
    }

    /// <summary>Walks geometries; its properties are the current geometry's.</summary>
    public class GeometryIterator : IDisposable
    {
        private readonly IEnumerator<GeometryRef> _geometries;

        internal GeometryIterator(IEnumerable<GeometryRef> geometries)
        {
            _geometries = geometries.ToList().GetEnumerator();
        }

        public bool MoveNext() => _geometries.MoveNext();

        public Guid IdGeometry => _geometries.Current.Id;

        public Lanlavik.IC.Core.Geometries.GeometryBase GeometryRef => _geometries.Current.Geometry;

        public Guid IdAspect => _geometries.Current.IdAspect;

        public void Dispose() => _geometries.Dispose();
    }

    /// <summary>Walks aspects; Copy gives the current aspect of one the look of the current aspect of another.</summary>
    public class AspectIterator : IDisposable
    {
        private readonly IEnumerator<AspectRef> _aspects;

        internal AspectIterator(IEnumerable<AspectRef> aspects)
        {
            _aspects = aspects.ToList().GetEnumerator();
        }

        public bool MoveNext() => _aspects.MoveNext();

        public Guid Id => _aspects.Current.Id;

        /// <summary>Gives the current aspect of <paramref name="target"/> the surface and point look of the current aspect of <paramref name="source"/>.</summary>
        public static void Copy(AspectIterator source, AspectIterator target)
        {
            AspectRef from = source._aspects.Current, to = target._aspects.Current;
            to.Surface = from.Surface?.Clone();
            to.Point = from.Point?.Clone();
        }

        public void Dispose() => _aspects.Dispose();
    }
}
