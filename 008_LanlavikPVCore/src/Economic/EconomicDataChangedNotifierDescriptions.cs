namespace Lanlavik.PV.Core.Economic
{
    using Lanlavik.ComponentModel;

    /// <summary>
    /// Descriptions used to launch notifications after economic data change (prices and costs to recompute).
    /// </summary>
    public static class EconomicDataChangedNotifierDescriptions
    {
        private static ObjectDescription<UINotifier<EconomicNotifierEventArgs>> _economicDataChangedNotifierDescription;

        /// <summary>
        /// Returns a description of a notifier used to launch notifications when economic data change; each object
        /// context asking for it within a request gets its own notifier.
        /// </summary>
        public static ObjectDescription<UINotifier<EconomicNotifierEventArgs>> EconomicDataChangedNotifierDescription
        {
            get
            {
                if (_economicDataChangedNotifierDescription == null)
                {
                    _economicDataChangedNotifierDescription = new ObjectDescription<UINotifier<EconomicNotifierEventArgs>>(ObjectScope.Request);
                }

                return _economicDataChangedNotifierDescription;
            }
        }
    }
}
