// Stand-in for the maker's framework class Lanlavik.Rights.FunctionManager: the function manager of a user's session.
namespace Lanlavik.Rights
{
    public class FunctionManager : FunctionManagerBase
    {
    }
}
