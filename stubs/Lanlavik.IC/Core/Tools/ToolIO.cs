// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolIO: what goes in and out of a map engine, the icons
// its aspects draw (by id) and the geometries of its sheets.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolIO
    {
        private readonly MapEngineRef _content;
        private readonly Dictionary<string, Bitmap> _icons = new Dictionary<string, Bitmap>();

        public ToolIO(MapEngineRef content)
        {
            _content = content;
        }

        /// <summary>Keeps a copy of the bitmap as the icon of that id (replacing the one it had).</summary>
        public void LoadIcon(string id, Bitmap bitmap)
        {
            if (_icons.TryGetValue(id, out Bitmap old))
                old.Dispose();
            _icons[id] = new Bitmap(bitmap);
        }

        /// <summary>The icon of that id; null when none is loaded.</summary>
        public Bitmap GetIcon(string id) => _icons.TryGetValue(id, out Bitmap icon) ? icon : null;

        /// <summary>The geometry of that id on that sheet; null when the sheet or the geometry is not there.</summary>
        public GeometryRef GetGeometryRef(Guid sheetId, Guid id) => _content.Map.Sheets.Get(sheetId)?.Get(id);
    }
}
