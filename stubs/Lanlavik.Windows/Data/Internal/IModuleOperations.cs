// Stand-in for the maker's framework: the default work of a module's commands, run by its manager.
using Lanlavik.Data;

namespace Lanlavik.Windows.Data.Internal
{
    internal interface IModuleOperations
    {
        /// <summary>Ends the open edits (validating them). Returns the violations found.</summary>
        BusinessResult SaveDefault();

        /// <summary>Drops the open edits and loads the data again.</summary>
        BusinessResult LoadDefault();

        /// <summary>Adds a new item (false when the module adds none).</summary>
        bool AddDefault();
    }
}
