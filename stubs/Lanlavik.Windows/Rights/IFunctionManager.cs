// Stand-in for the maker's framework interface Lanlavik.Windows.Rights.IFunctionManager: what the client's function
// manager gives the helpers that read the user's functions (rights) by id.
using Lanlavik.Rights;

namespace Lanlavik.Windows.Rights
{
    public interface IFunctionManager
    {
        /// <summary>The function of that id, or null when the user holds none.</summary>
        Function GetFunction(string functionId);
    }
}
