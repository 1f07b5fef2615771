namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A spreading unit with its map object.</summary>
    public class SpreadingUnitMapObject
    {
        public SpreadingUnit SpreadingUnit { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
