// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Raster: an image laid on the map, the rectangle it
// covers (its geometry) and the connection string of the tiles it is drawn from.
using Lanlavik.IC.Common;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Geometries
{
    public class Raster : GeometryBase
    {
        private Rectangle2d _coordinates;

        public Raster(string srsId) : base(NetTopologySuite.Geometries.Polygon.Empty, srsId)
        {
        }

        /// <summary>Where the tiles are read from.</summary>
        public ConnectionString ConnectionString { get; set; }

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
    }
}
