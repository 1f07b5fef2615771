// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Raster: an image laid on the map, known by the
// rectangle it covers and the connection string of its tiles. Its geometry (what its well-known binary form holds) is
// that rectangle.
using Lanlavik.IC.Common;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries
{
    public class Raster : CollectionableGeometryBase
    {
        private Rectangle2d _coordinates;

        public Raster(string srsId)
            : base(srsId)
        {
        }

        /// <summary>The rectangle the image covers.</summary>
        public Rectangle2d Coordinates
        {
            get => _coordinates;
            set
            {
                _coordinates = value;
                Geometry = new GeometryFactory().ToGeometry(new Envelope(value.Left, value.Right, value.Bottom, value.Top));
            }
        }

        /// <summary>Where the image's tiles are read from.</summary>
        public ConnectionString ConnectionString { get; set; }
    }
}
