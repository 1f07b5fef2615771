// Stand-in for the maker's framework interface Lanlavik.Windows.Lookups.Managers.ILookupManagerProvider: what gives the
// manager linking a lookup field with its module (the manager itself gives itself).
namespace Lanlavik.Windows.Lookups.Managers
{
    public interface ILookupManagerProvider
    {
        LookupManagerBase Manager { get; }
    }
}
