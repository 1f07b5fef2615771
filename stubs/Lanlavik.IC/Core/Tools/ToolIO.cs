// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolIO: what goes in and out of a map engine, the icons
// its aspects draw (by id) and the geometries of its sheets.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolIO
    {
        private readonly MapEngineRef _content;
        private readonly Dictionary<Guid, Lanlavik.IC.Common.Imaging.Filters.ImageFilter> _imageFilters = new Dictionary<Guid, Lanlavik.IC.Common.Imaging.Filters.ImageFilter>();

        public ToolIO(MapEngineRef content)
        {
            _content = content;
        }

        /// <summary>Makes image filters of those ids (none applied until one is given with <see cref="UpdateImageFilter"/>).</summary>
        public void CreateImageFilters(IEnumerable<Guid> ids)
        {
            foreach (Guid id in ids)
            {
                if (!_imageFilters.ContainsKey(id))
                    _imageFilters.Add(id, null);
            }
        }

        /// <summary>Gives the image filter of that id what it applies (the id must have been made).</summary>
        public void UpdateImageFilter(Guid id, Lanlavik.IC.Common.Imaging.Filters.ImageFilter filter)
        {
            if (!_imageFilters.ContainsKey(id))
                throw new ArgumentException("No image filter has that id.", nameof(id));
            _imageFilters[id] = filter;
        }

        /// <summary>The ids of the image filters made.</summary>
        public IEnumerable<Guid> GetImageFilterIds() => _imageFilters.Keys.ToList();

        /// <summary>What the image filter of that id applies; null when it applies nothing yet or has not been made.</summary>
        public Lanlavik.IC.Common.Imaging.Filters.ImageFilter GetImageFilter(Guid id) => _imageFilters.TryGetValue(id, out var filter) ? filter : null;

        /// <summary>Keeps a copy of the bitmap as the icon of that id (replacing the one it had).</summary>
        public void LoadIcon(string id, Bitmap bitmap)
        {
            _content.Images.Add(id, bitmap);
        }

        /// <summary>A copy of the icon of that id (the caller disposes it); null when none is loaded.</summary>
        public Bitmap GetIcon(string id) => _content.Images.Get(id) is Bitmap icon ? new Bitmap(icon) : null;

        /// <summary>The ids of the icons loaded.</summary>
        public IEnumerable<string> GetIconIds() => _content.Images.Ids.ToList();

        /// <summary>Walks the geometries the filter takes.</summary>
        public GeometryIterator GetGeometryIterator(GeometryFilter filter) => new GeometryIterator(filter.Select(_content.Map));

        /// <summary>The geometry of that id on that sheet; null when the sheet or the geometry is not there.</summary>
        public GeometryRef GetGeometryRef(Guid sheetId, Guid id) => _content.Map.Sheets.Get(sheetId)?.Get(id);

        /// <summary>Ids of the geometries that sheet holds (none when the map has no such sheet).</summary>
        public IEnumerable<Guid> GetIdGeometriesLoaded(Guid sheetId) => Sheet(sheetId).Select(item => item.Id).ToList();

        /// <summary>Copies of the objects of that sheet, in that order.</summary>
        public IEnumerable<GeoObject> GetGeometriesRef(Guid sheetId, GeometryOrder order) => Sheet(sheetId).GetGeometries(order).Select(item => item.Get()).ToList();

        /// <summary>Copies of the objects of those ids the sheet holds.</summary>
        public IEnumerable<GeoObject> GetGeometriesRef(Guid sheetId, IEnumerable<Guid> ids) => GetGeometries(sheetId, ids);

        /// <summary>A copy of the object of that id on that sheet; null when the sheet does not hold it.</summary>
        public GeoObject GetGeometry(Guid sheetId, Guid id) => GetGeometryRef(sheetId, id)?.Get();

        /// <summary>Copies of the objects of those ids the sheet holds.</summary>
        public IEnumerable<GeoObject> GetGeometries(Guid sheetId, IEnumerable<Guid> ids) => ids.Select(id => GetGeometry(sheetId, id)).Where(item => item != null).ToList();

        /// <summary>Puts the object on the sheet (replacing the one of the same id).</summary>
        public void LoadGeometry(Guid sheetId, GeoObject geoObject) => _content.Map.Sheets.Get(sheetId)?.Add(geoObject);

        /// <summary>Takes the objects of those ids off the sheet.</summary>
        public void UnloadGeometries(Guid sheetId, IEnumerable<Guid> ids) => _content.Map.Sheets.Get(sheetId)?.Remove(ids);

        /// <summary>Takes every object out of the sheet; the sheet stays in the map, empty.</summary>
        public void UnloadSheet(Guid sheetId) => _content.Map.Sheets.Get(sheetId)?.Clear();

        public bool Contain(Guid sheetId, Guid id) => Sheet(sheetId).Contains(id);

        /// <summary>Whether the object of that id is drawn (false when the sheet does not hold it).</summary>
        public bool GetVisible(Guid sheetId, Guid id) => GetGeometryRef(sheetId, id)?.Visible ?? false;

        public void SetVisible(Guid sheetId, Guid id, bool visible) => SetVisible(sheetId, new[] { id }, visible);

        public void SetVisible(Guid sheetId, IEnumerable<Guid> ids, bool visible)
        {
            foreach (GeometryRef geometryRef in ids.Select(id => GetGeometryRef(sheetId, id)).Where(item => item != null))
                geometryRef.Visible = visible;
        }

        /// <summary>Id of the sheet holding the object of that id; Guid.Empty when none does.</summary>
        public Guid FindSheet(Guid id) => _content.Map.Sheets.FirstOrDefault(sheet => sheet.Contains(id))?.Id ?? Guid.Empty;

        /// <summary>Drops what was drawn of a raster object of that sheet, to draw it anew; this stand-in draws no raster
        /// ahead and keeps nothing to drop.</summary>
        public void ResetRasterCache(Guid sheetId, Guid id)
        {
        }

        private SheetRef Sheet(Guid sheetId) => _content.Map.Sheets.Get(sheetId) ?? new SheetRef(sheetId);
    }
}
