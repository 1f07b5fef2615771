namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>An untreated zone with its map object.</summary>
    public class ExclusionZntZoneMapObject
    {
        public ExclusionZntZone Zone { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
