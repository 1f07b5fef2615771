namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>An area excluded by an untreated zone, with its map object.</summary>
    public class ExcludedZntAreaMapObject
    {
        public ExcludedZntArea Area { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
