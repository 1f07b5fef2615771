// Stand-in for the maker's framework enum Lanlavik.Data.Internal.ResourceTypes: where the message of a violation is looked up.
namespace Lanlavik.Data.Internal
{
    public enum ResourceTypes
    {
        None = 0,
        CoreResource = 1,
        Custom = 2,
        /// <summary>The name 001 gives to the same application resources (its "Startup.Errors" keys, as 003's Custom ones).</summary>
        Application = Custom,
        /// <summary>The name the domain checks of the third DAL give to the same application resources ("Startup.Errors" keys).</summary>
        Mandatory = Custom,
        /// <summary>The application's text resources (003's "Startup.Errors" keys of the user directory rules).</summary>
        Text = 3
    }
}
