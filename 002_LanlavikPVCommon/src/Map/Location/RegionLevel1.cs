namespace Lanlavik.PV.Common.Map.Location
{
    /// <summary>A first-level region (for example a region) of the location reference data.</summary>
    public class RegionLevel1
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV_System.RegionLevel1";
    }
}
