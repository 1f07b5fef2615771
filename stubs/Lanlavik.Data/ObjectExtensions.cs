// Stand-in for the maker's framework extension of Lanlavik.Data on objects (As<T>: the object as T, null when it is not one).
namespace Lanlavik.Data
{
    public static class ObjectExtensions
    {
        public static T As<T>(this object value) where T : class => value as T;
    }
}
