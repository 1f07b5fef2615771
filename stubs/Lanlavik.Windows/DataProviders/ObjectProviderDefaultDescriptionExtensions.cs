// Stand-in for the maker's framework extension IObjectProvider.InstanceFor<T>(): the object of T's own description (its
// static ObjectDescription field, Description first, else one of the context), asked of a view's module.
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.ComponentModel
{
    public static class ObjectProviderDefaultDescriptionExtensions
    {
        public static T InstanceFor<T>(this IObjectProvider provider) where T : class
        {
            return provider.InstanceFor(UIModuleBase<object>.DefaultDescription<T>());
        }
    }
}
