using Lanlavik.ComponentModel;
using Lanlavik.Progiciel.Startup;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// Domain initialisation input of a silent start: it gives the information set by the caller instead of asking the user.
    /// </summary>
    public class SilentInitializationInputProvider : IByCodeInitializationInfoProvider
    {
        public static ObjectDescription<SilentInitializationInputProvider> Description = new ObjectDescription<SilentInitializationInputProvider>(ObjectScope.StartupManager);

        public SilentInitializationInfos SilentInitializationInfos { get; set; }
    }
}
