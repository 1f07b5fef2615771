// Stand-in for the maker's framework extension method IsNotNull: whether a value (an object, or a nullable value such as a
// Guid?) is set.
namespace Lanlavik
{
    public static class ObjectExtensions
    {
        public static bool IsNotNull(this object value) => value != null;
    }
}
