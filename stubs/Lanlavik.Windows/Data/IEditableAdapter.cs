// Stand-in for the maker's framework interface Lanlavik.Data.IEditableAdapter: an entity adapted for edit in the client
// (a view, a module), read by the grids and tools as the entity it adapts. Held by the Lanlavik.Windows stand-in beside
// EditableAdapterBase, which implements it.
namespace Lanlavik.Data
{
    public interface IEditableAdapter
    {
        /// <summary>The entity adapted.</summary>
        object Entity { get; }
    }
}
