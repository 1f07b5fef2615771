namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>A folder (farm group) offered to a smartphone.</summary>
    public class SmartFolder
    {
        /// <summary>Farm group id, "B"-formatted.</summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public bool Organism { get; set; }

        public string ApplicationVersion { get; set; }

        public string FolderVersion { get; set; }

        public string Radical { get; set; }

        /// <summary>Client id in upper case; empty when none or unknown to the user directory.</summary>
        public string ClientId { get; set; }
    }
}
