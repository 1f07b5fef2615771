using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>An islet with its map object.</summary>
    public class IsletMapObject
    {
        public Islet Islet { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
