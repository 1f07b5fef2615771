// Stand-in for the maker's framework extensions Lanlavik.IC.Common.Tools on any object (IsNull).
namespace Lanlavik.IC.Common.Tools
{
    public static class ObjectExtensions
    {
        /// <summary>True when the reference is null.</summary>
        public static bool IsNull(this object value)
        {
            return value == null;
        }
    }
}
