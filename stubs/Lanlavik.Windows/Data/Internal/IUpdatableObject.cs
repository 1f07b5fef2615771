// Stand-in for the maker's framework interface Lanlavik.Windows.Data.Internal.IUpdatableObject: an object edited in the
// client, as its edit state tells (see UpdatableObjectBase).
namespace Lanlavik.Windows.Data.Internal
{
    public interface IUpdatableObject
    {
        /// <summary>The object is new and being edited for the first time.</summary>
        bool IsAdding { get; }
    }
}
