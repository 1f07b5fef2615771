using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A farm labour team as sent to the mobile application (ids in the "B" format).</summary>
    public class JsonLabourTeam
    {
        [Key]
        public string Id { get; set; }

        public string Name { get; set; }

        public string FarmGroupId { get; set; }

        public bool IsVisible { get; set; }

        /// <summary>Added, updated or deleted (SPSyncStatus).</summary>
        public string SyncStatus { get; set; }

        public List<JsonLabourTeamComposition> Compositions { get; set; }
    }
}
