namespace Lanlavik.PV.Common.Map.SNA
{
    /// <summary>A non-agricultural surface with its map object.</summary>
    public class SnaMapObject
    {
        public Sna Sna { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
