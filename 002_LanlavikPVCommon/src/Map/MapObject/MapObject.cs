namespace Lanlavik.PV.Common.Map.MapObject
{
    /// <summary>A map object: the geometry of an entity drawn on the map.</summary>
    public class MapObject
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV.MapObject";
    }
}
