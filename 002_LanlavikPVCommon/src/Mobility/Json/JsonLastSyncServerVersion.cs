namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A last sync server version as the mobile synchronisation JSON carries it.</summary>
    public class JsonLastSyncServerVersion
    {
        public int ConceptId { get; set; }
    }
}
