namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>An excluded area of a spreading unit with its map object.</summary>
    public class ExcludedSPAreaMapObject
    {
        public ExcludedSPAreaMapObject()
        {
        }

        public ExcludedSPAreaMapObject(ExcludedSPArea excludedSPArea, PVMapObject mapObject)
        {
            ExcludedSPArea = excludedSPArea;
            MapObject = mapObject;
        }

        public ExcludedSPArea ExcludedSPArea { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
