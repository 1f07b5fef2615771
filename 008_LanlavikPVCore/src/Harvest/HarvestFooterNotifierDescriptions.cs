using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Harvest
{
    /// <summary>
    /// Class providing informations on the <see cref="UINotifier{TNotifierArgs}"/> of the harvest footer.
    /// </summary>
    public static class HarvestFooterNotifierDescriptions
    {
        private static ObjectDescription<UINotifier<HarvestFooterNotifierEventArgs>> _harvestFooterNotifierDescription;
        /// <summary>
        /// Description of the harvest footer notifier.
        /// </summary>
        public static ObjectDescription<UINotifier<HarvestFooterNotifierEventArgs>> HarvestFooterNotifierDescription
        {
            get
            {
                // Created lazily on first access, then the same instance is returned each time;
                // this lazy setup is not thread-safe.
                if (_harvestFooterNotifierDescription == null)
                {
                    // Application scope, so the whole application shares one harvest footer
                    // notifier.
                    _harvestFooterNotifierDescription = new ObjectDescription<UINotifier<HarvestFooterNotifierEventArgs>>(ObjectScope.Application);
                }
                return _harvestFooterNotifierDescription;
            }
        }
    }
}
