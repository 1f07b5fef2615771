namespace Lanlavik.PV.Common.Map.SIE
{
    /// <summary>An element of ecological interest with its map object.</summary>
    public class SIEMapObject
    {
        public SIE Sie { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
