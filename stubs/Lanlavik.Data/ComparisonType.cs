// Stand-in for the maker's framework enum Lanlavik.Data.ComparisonType: what two entities are compared on.
namespace Lanlavik.Data
{
    public enum ComparisonType
    {
        /// <summary>The values the entity stores in the database.</summary>
        Database
    }
}
