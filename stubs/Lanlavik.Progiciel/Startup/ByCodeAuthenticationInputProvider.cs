// Stand-in for the maker's framework class Lanlavik.Progiciel.Startup.ByCodeAuthenticationInputProvider: the start's
// sign-in input when it comes from code: it asks the provider set in ExternalAuthenticationInfoProvider.
using Lanlavik.ComponentModel;

namespace Lanlavik.Progiciel.Startup
{
    public class ByCodeAuthenticationInputProvider
    {
        public static ObjectDescription<ByCodeAuthenticationInputProvider> Description =
            new ObjectDescription<ByCodeAuthenticationInputProvider>(ObjectScope.StartupManager);

        public IByCodeAuthenticationInfoProvider ExternalAuthenticationInfoProvider { get; set; }

        /// <summary>The sign-in information of the external provider, null when none is set.</summary>
        public ByCodeAuthenticationInfo GetAuthenticationInfo() => ExternalAuthenticationInfoProvider?.GetAuthenticationInfo();
    }
}
