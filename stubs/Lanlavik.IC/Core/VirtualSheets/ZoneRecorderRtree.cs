// Stand-in for the maker's framework class Lanlavik.IC.Core.VirtualSheets.ZoneRecorderRtree: the zones of a virtual sheet
// already loaded, so that a zone is loaded once.
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.VirtualSheets
{
    public class ZoneRecorderRtree
    {
        private readonly List<Rectangle2d> _zones = new List<Rectangle2d>();

        /// <summary>
        /// Records the zone; false when zones already recorded cover it wholly (nothing to load). Otherwise
        /// <paramref name="subZonesExcluded"/> gives the parts of it already loaded (null when none).
        /// </summary>
        public bool Record(ref Rectangle2d zone, ref List<Rectangle2d> subZonesExcluded)
        {
            Rectangle2d asked = zone;
            if (_zones.Any(item => item.Left <= asked.Left && item.Right >= asked.Right && item.Bottom <= asked.Bottom && item.Top >= asked.Top))
                return false;
            List<Rectangle2d> loaded = _zones
                .Where(item => item.Left < asked.Right && asked.Left < item.Right && item.Bottom < asked.Top && asked.Bottom < item.Top)
                .Select(item => new Rectangle2d { Left = System.Math.Max(item.Left, asked.Left), Right = System.Math.Min(item.Right, asked.Right), Bottom = System.Math.Max(item.Bottom, asked.Bottom), Top = System.Math.Min(item.Top, asked.Top) })
                .ToList();
            subZonesExcluded = loaded.Count == 0 ? null : loaded;
            _zones.Add(asked);
            return true;
        }

        /// <summary>Forgets every zone recorded.</summary>
        public void Reset()
        {
            _zones.Clear();
        }
    }
}
