// Stand-in for the maker's framework class Lanlavik.Rights.WorkingRight: the working levels of a right, under the names
// some callers compare a function's RightType with.
namespace Lanlavik.Rights
{
    public static class WorkingRight
    {
        /// <summary>No right on the function.</summary>
        public const RightType NoRight = RightType.None;
    }
}
