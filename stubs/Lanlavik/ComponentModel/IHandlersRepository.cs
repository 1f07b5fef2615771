// Stand-in for the maker's framework interface Lanlavik.ComponentModel.IHandlersRepository: an object holding the handlers
// its child modules look up (a module hosted in another hands that module on as its ParentHandlersRepository).
namespace Lanlavik.ComponentModel
{
    public interface IHandlersRepository
    {
    }
}
