namespace Lanlavik.PV.Common.Map.Config.SRS
{
    /// <summary>A spatial reference system as the lookups list it (PV_System.SpatialReferenceSystem): its id, code, country and whether it is geographic (latitude, longitude).</summary>
    public class LookupSrs
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string SrsId { get; set; }

        public int ManagedCountryId { get; set; }

        public bool IsGeoSystem { get; set; }
    }
}
