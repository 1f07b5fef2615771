// Stand-in for the maker's framework interface Lanlavik.ComponentModel.IIsAliveProvider: an object (a module, a view) that
// tells whether it is still in use, so that the work it started after it was closed is dropped.
namespace Lanlavik.ComponentModel
{
    public interface IIsAliveProvider
    {
        bool IsAlive { get; }
    }
}
