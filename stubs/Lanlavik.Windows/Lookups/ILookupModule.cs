// Stand-in for the maker's framework interface Lanlavik.Windows.Lookups.ILookupModule: a module behind the list of a lookup
// field, and the manager linking it with the field it is open for (null while it is open for none).
namespace Lanlavik.Windows.Lookups
{
    public interface ILookupModule
    {
        LookupManagerBase CurrentManager { get; set; }
    }
}
