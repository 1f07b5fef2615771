using System;

namespace Lanlavik.PV.Common.Farmtrack
{
    /// <summary>What the Farmtrack import wizard imports: the tracks of a resource between two dates for a farm and a harvest
    /// year, the distance (geofence threshold) within which a track belongs to a plot, and the token the import is made
    /// with.</summary>
    public class FarmtrackImportParam
    {
        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public DateTime? BeginDate { get; set; }

        public DateTime? EndDate { get; set; }

        public int? GeofenceThreshold { get; set; }

        public long? ResourceId { get; set; }

        public string Token { get; set; }
    }
}
