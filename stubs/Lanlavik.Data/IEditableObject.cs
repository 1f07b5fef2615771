// Stand-in for the maker's framework interface Lanlavik.Data.IEditableObject: an object edited in a transaction of its
// own (BeginEdit opens it, EndEdit checks and commits it with the result of the checks, CancelEdit drops it).
namespace Lanlavik.Data
{
    public interface IEditableObject
    {
        void BeginEdit();

        BusinessResult EndEdit();

        void CancelEdit();
    }
}
