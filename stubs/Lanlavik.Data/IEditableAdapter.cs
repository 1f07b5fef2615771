// Stand-in for the maker's framework interface Lanlavik.Data.IEditableAdapter: an object adapting an entity for edit in the
// client (a view, a module), giving the entity it adapts.
namespace Lanlavik.Data
{
    public interface IEditableAdapter
    {
        /// <summary>The entity adapted.</summary>
        object Entity { get; }
    }
}
