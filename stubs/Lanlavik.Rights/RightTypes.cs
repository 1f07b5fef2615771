// Stand-in for the maker's framework constants Lanlavik.Rights.RightTypes.
namespace Lanlavik.Rights
{
    /// <summary>The right types a function's right is compared with: none, and a right not set (no right either).</summary>
    public static class RightTypes
    {
        public const RightType None = RightType.None;
        public const RightType NotSet = RightType.None;
    }
}
