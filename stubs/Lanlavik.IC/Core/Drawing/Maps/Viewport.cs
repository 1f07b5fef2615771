// Stand-in for the maker's framework class Lanlavik.IC.Core.Drawing.Maps.Viewport: the surface a map space is drawn on,
// in pixels.
using System.Drawing;

namespace Lanlavik.IC.Core.Drawing.Maps
{
    public class Viewport
    {
        public Viewport(Size size)
        {
            Size = size;
        }

        public Size Size { get; }
    }
}
