// Stand-in for the maker's framework type Lanlavik.Rights.RightAccessType: the right levels a function's right type is
// compared with.
namespace Lanlavik.Rights
{
    public static class RightAccessType
    {
        public const RightType Read = RightType.Read;
    }
}
