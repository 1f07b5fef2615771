// Stand-in for the maker's framework interface Lanlavik.Data.IUpAndDownArrowItem: an entity of an ordered list whose rows
// the user moves up and down (the moves swap the Order of two entities).
namespace Lanlavik.Data
{
    public interface IUpAndDownArrowItem
    {
        /// <summary>The place of the entity in its list.</summary>
        int Order { get; set; }

        /// <summary>False when the entity refuses any move.</summary>
        bool IsMovable { get; }
    }
}
