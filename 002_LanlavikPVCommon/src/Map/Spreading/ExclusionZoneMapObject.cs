namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>An exclusion zone with its map object.</summary>
    public class ExclusionZoneMapObject
    {
        public ExclusionZone Zone { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
