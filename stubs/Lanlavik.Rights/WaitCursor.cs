// Stand-in for the maker's framework class Lanlavik.Rights.WaitCursor: named by an alias of the import DAL, no member used.
namespace Lanlavik.Rights
{
    public static class WaitCursor
    {
    }
}
