namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>An exclusion zone of the spreading plan with its map object.</summary>
    public class ExclusionSPZoneMapObject
    {
        public ExclusionSPZone Zone { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
