namespace Lanlavik.PV.Common.Map.Location
{
    /// <summary>A city (commune) of the location reference data.</summary>
    public class City
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV.City";
    }
}
