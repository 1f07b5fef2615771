// Stand-in for the maker's framework constants Lanlavik.Data.AuthorizationRightKindB: kinds of a right, as sent to the
// Right API ("rightKind"). The value is the stand-in's own; the Right API stand-in grants a right with the kinds it is given.
namespace Lanlavik.Data
{
    public static class AuthorizationRightKindB
    {
        public const int AuthorizationRightKindA = 1;
    }
}
