// Stand-in for the maker's framework class Lanlavik.IC.Core.VirtualSheets.Request: what the map asks of a virtual sheet,
// the zone it shows (its frustum) in the map's spatial reference system.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.VirtualSheets
{
    public class Request
    {
        public Request(Rectangle2d zone, string srsId)
        {
            FrustumDevice = new Frustum(zone);
            SrsId = srsId;
        }

        /// <summary>The zone shown.</summary>
        public Frustum FrustumDevice { get; }

        public string SrsId { get; }

        public class Frustum
        {
            public Frustum(Rectangle2d bounding)
            {
                Bounding = bounding;
            }

            public Rectangle2d Bounding { get; }
        }
    }
}
