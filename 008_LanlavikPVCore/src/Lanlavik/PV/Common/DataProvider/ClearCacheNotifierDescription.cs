using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Common.DataProvider
{
    /// <summary>
    /// The description of the notifier that clears the caches of the data providers: application scope, as the providers
    /// listening to it (units, locations) are kept for the whole application.
    /// </summary>
    public static class ClearCacheNotifierDescription
    {
        public static readonly ObjectDescription<UINotifier<ClearCacheNotifierEventArgs>> Description =
            new ObjectDescription<UINotifier<ClearCacheNotifierEventArgs>>(ObjectScope.Application);
    }
}
