// Stand-in for the maker's framework constants Lanlavik.Data.BusinessErrorKinds: the kinds (codes) of business errors a
// BusinessResult carries, grouped by family. The values are the stand-in's own; only their distinctness matters to callers.
namespace Lanlavik.Data
{
    public static class BusinessErrorKinds
    {
        public static class Rule
        {
            public const int InvalidLength = 1001;
        }

        public static class EntityRef
        {
            public const int EntityRefBase = 2001;
        }

        public static class DatabaseRef
        {
            public const int PrimaryKeyError = 3001;
        }
    }
}
