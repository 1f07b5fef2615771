namespace Lanlavik.PV.Common.Map.Location
{
    /// <summary>A location: the row a country, region or city refers to for its name and map object.</summary>
    public class Location
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV.Location";
    }
}
