// Stand-in for the maker's framework interface Lanlavik.ComponentModel.IObjectProvider: gives the object of a description.
namespace Lanlavik.ComponentModel
{
    public interface IObjectProvider
    {
        T InstanceFor<T>(IObjectDescription<T> description) where T : class;
    }
}
