namespace Lanlavik.PV.Common.Map.Location
{
    /// <summary>A second-level region (for example a department) of the location reference data.</summary>
    public class RegionLevel2
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV.RegionLevel2";
    }
}
