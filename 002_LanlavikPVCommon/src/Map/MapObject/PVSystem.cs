namespace Lanlavik.PV.Common.Map.MapObject
{
    /// <summary>Reference tables of the PV_System schema the map objects refer to.</summary>
    public static class PVSystem
    {
        /// <summary>The spatial reference system of a map object's coordinates.</summary>
        public static class SpatialReferenceSystem
        {
            public const string MainTableName = "PV_System.SpatialReferenceSystem";
        }
    }
}
