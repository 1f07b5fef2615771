// Stand-in for the maker's framework interface Lanlavik.Data.IEditableObject: an object edited in a transaction of its
// own (BeginEdit opens it, EndEdit checks and commits it with the result of the checks, CancelEdit drops it).
namespace Lanlavik.Data
{
    public interface IEditableObject
    {
        void BeginEdit();

        BusinessResult EndEdit();

        void CancelEdit();

        /// <summary>Whether an edit (an addition or a modification) is under way.</summary>
        bool IsEditing { get; }

        /// <summary>Whether a modification of the object is under way.</summary>
        bool IsModifying { get; }
    }
}
