namespace Lanlavik.PV.Common.Map.Secondary
{
    /// <summary>A secondary object with its map object.</summary>
    public class SecondaryObjectMapObject
    {
        public SecondaryObject SecondaryObject { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
