// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.Internal.LookupParamsEmpty: the parameters of a
// lookup that takes none.
namespace Lanlavik.Windows.Lookups.Internal
{
    public class LookupParamsEmpty
    {
    }
}
