// Stand-in for the maker's framework class Lanlavik.Progiciel.Startup.ByCodeInitializationInputProvider: the start's
// domain initialisation input when it comes from code.
using Lanlavik.ComponentModel;

namespace Lanlavik.Progiciel.Startup
{
    public class ByCodeInitializationInputProvider
    {
        public static ObjectDescription<ByCodeInitializationInputProvider> Description =
            new ObjectDescription<ByCodeInitializationInputProvider>(ObjectScope.StartupManager);

        public IByCodeInitializationInfoProvider ExternalInitializationInfoProvider { get; set; }
    }
}
