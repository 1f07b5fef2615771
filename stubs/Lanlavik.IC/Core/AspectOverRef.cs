// Stand-in for the maker's framework class Lanlavik.IC.Core.AspectOverRef: an aspect drawn over a whole sheet (a fill, a
// pattern icon and a raster laid on every surface of it).
using System.Drawing;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core
{
    public class AspectOverRef
    {
        public SurfaceOver Surface { get; } = new SurfaceOver();

        public class SurfaceOver
        {
            public Color FillColor { get; set; }

            /// <summary>Id of the icon the surface is hatched with; empty for none.</summary>
            public string PatternIconId { get; set; } = string.Empty;

            /// <summary>Where the raster laid on the surface is read from; empty for none.</summary>
            public ConnectionString RasterConnectionString { get; set; } = new ConnectionString(string.Empty);
        }
    }
}
