namespace Lanlavik.PV.Common.Map.Location
{
    /// <summary>A country of the location reference data.</summary>
    public class Country
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV_System.Country";
    }
}
