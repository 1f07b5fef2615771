using Lanlavik.Data;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A level-2 region (department) where a soil kind is found, as sent to the mobile application: one entry a
    /// soil kind and region.</summary>
    public class JsonSoilKindRegion
    {
        public JsonSoilKindRegion(string soilKindId, string regionLevel2Code)
        {
            SoilKindId = soilKindId;
            RegionLevel2Code = regionLevel2Code;
        }

        [Key]
        public string SoilKindId { get; set; }

        [Key]
        public string RegionLevel2Code { get; set; }
    }
}
