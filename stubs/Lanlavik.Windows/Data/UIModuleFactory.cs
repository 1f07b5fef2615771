// Stand-in for the maker's framework class Lanlavik.Windows.Data.UIModuleFactory: makes the module a screen shows, once it
// is set up (OnInitialized).
using System;

namespace Lanlavik.Windows.Data
{
    public static class UIModuleFactory
    {
        public static T CreateModule<T>() where T : class, new()
        {
            return (T)Initialize(new T());
        }

        /// <summary>The module of that type (a module with a parameterless constructor).</summary>
        public static object CreateModule(Type moduleType)
        {
            return Initialize(Activator.CreateInstance(moduleType));
        }

        private static object Initialize(object module)
        {
            module.GetType().GetMethod("OnInitialized", Type.EmptyTypes)?.Invoke(module, null);
            return module;
        }
    }
}
