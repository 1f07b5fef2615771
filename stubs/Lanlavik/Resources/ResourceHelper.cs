// Stand-in for the maker's framework class Lanlavik.Resources.ResourceHelper: reads the texts of resource keys (the
// application's resources derive from it).
namespace Lanlavik.Resources
{
    public abstract class ResourceHelper
    {
        /// <summary>The text of the key (the key itself when it has none).</summary>
        public abstract string GetString(string key);
    }
}
