// Stand-in for the maker's framework enum Lanlavik.Data.Internal.ResourceTypes: where the message of a violation is looked up.
namespace Lanlavik.Data.Internal
{
    public enum ResourceTypes
    {
        None = 0,
        CoreResource = 1,
        Custom = 2
    }
}
