namespace Lanlavik.PV.Common.Map.PrintingZone
{
    /// <summary>A printing zone with its map object.</summary>
    public class PrintingZoneMapObject
    {
        public PrintingZone PrintingZone { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
