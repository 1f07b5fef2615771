namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>The kind of file a device synchronisation exchanges or keeps.</summary>
    public enum SyncFileKind
    {
        Xml = 0,
        XML = Xml,
        Json = 1,
        JSON = Json,
        JsonFile = 2,
        OriginJSON = 3,
        PCFFile = 4,
        Smart = 5,
        Merged = 6
    }
}
