// Stand-in for the maker's framework method Lanlavik.ApplicationResources.SetResourcesAlias: sets the value of a
// resource alias (for example "Activity"), read back by GetResourcesAliasValue.
namespace Lanlavik
{
    public static class ApplicationResourcesAliasExtensions
    {
        public static void SetResourcesAlias(this ApplicationResources resources, string alias, string value)
        {
            resources.RegisterAlias(alias, value);
        }
    }
}
