// Stand-in for the maker's framework: the instance property declared by each view class.
using System;
using System.Collections.Concurrent;

namespace Lanlavik.Windows.Data.Internal
{
    internal static class EntityInstancePropertyRegistry
    {
        private static readonly ConcurrentDictionary<Type, IEntityInstanceProperty> Instances = new ConcurrentDictionary<Type, IEntityInstanceProperty>();

        public static void Register(Type viewType, IEntityInstanceProperty instance) => Instances[viewType] = instance;

        public static bool TryGet(Type viewType, out IEntityInstanceProperty instance)
        {
            // The view class's static fields (its instance property among them) are set up on first use of the class.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(viewType.TypeHandle);
            return Instances.TryGetValue(viewType, out instance);
        }
    }
}
