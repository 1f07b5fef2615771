// Stand-in for the maker's framework interface Lanlavik.ComponentModel.IObjectProviderOwner: an owner of an object
// context (a module), whose context its helpers ask for the data providers and caches it holds.
namespace Lanlavik.ComponentModel
{
    public interface IObjectProviderOwner
    {
        ObjectContext Context { get; }
    }
}
