/*
 * Holds one immutable rule linking a cause business kind to the surface kind it affects, with an
 * optional distance that may be null.
 */
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class Setting
    {
        public ObjectBusinessKind CauseKind { get; private set; }
        public SurfaceKind SurfaceKind { get; private set; }

        public double? Distance { get; private set; }

        public Setting(ObjectBusinessKind causeKind, SurfaceKind surfaceKind, double? distance)
        {
            CauseKind = causeKind;
            SurfaceKind = surfaceKind;
            Distance = distance;
        }
    }
}
