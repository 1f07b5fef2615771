namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A intervention as the mobile synchronisation JSON carries it.</summary>
    public class JsonIntervention
    {
        /// <summary>Login of the user who changed the intervention last.</summary>
        public string LastUserModificationUserLogin { get; set; }

        public string Id { get; set; }

        public string SyncStatus { get; set; }
    }
}
