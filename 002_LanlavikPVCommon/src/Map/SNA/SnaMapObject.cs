namespace Lanlavik.PV.Common.Map.SNA
{
    /// <summary>A non-agricultural surface with its map object.</summary>
    public class SnaMapObject
    {
        public SnaMapObject()
        {
        }

        /// <summary>The surface and its map object (none where the sheet does not hold it).</summary>
        public SnaMapObject(Sna sna, PVMapObject mapObject)
        {
            Sna = sna;
            MapObject = mapObject;
        }

        public Sna Sna { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
