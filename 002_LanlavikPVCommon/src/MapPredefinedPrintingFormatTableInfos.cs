namespace Lanlavik.PV.Common
{
    /// <summary>Where the predefined printing formats of the map are stored: schema and table.</summary>
    public static class MapPredefinedPrintingFormatTableInfos
    {
        public const string NamespaceName = "PV_System";

        public const string MainTableName = "MapPredefinedPrintingFormat";
    }
}
