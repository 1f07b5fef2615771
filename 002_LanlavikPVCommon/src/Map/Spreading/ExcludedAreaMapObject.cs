namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>An excluded area with its map object.</summary>
    public class ExcludedAreaMapObject
    {
        public ExcludedArea Area { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
