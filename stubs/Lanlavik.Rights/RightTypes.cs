// Stand-in for the maker's framework type Lanlavik.Rights.RightTypes: the right levels a function's right type is
// compared with, as the right types they stand for.
namespace Lanlavik.Rights
{
    public static class RightTypes
    {
        public const RightType None = RightType.None;

        /// <summary>No right given to the function.</summary>
        public const RightType NotSet = RightType.None;
    }
}
