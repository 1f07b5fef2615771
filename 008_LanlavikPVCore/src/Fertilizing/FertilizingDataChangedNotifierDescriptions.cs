/*
 * Exposes one static description of a transient notifier for effluent stock data changes, built on
 * the first read of the property and reused after that.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Fertilizing
{
    public static class FertilizingDataChangedNotifierDescriptions
    {
        private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _effluentStockDataChangedNotifierDescription;
        /// <summary>
        /// Notifier to refresh views when effluent stock data is changed.
        /// </summary>
        public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> EffluentStockDataNotifierChangedDescription
        {
            get
            {
                // The ?? keeps the first instance, so every later read returns the same
                // description; ObjectScope.Transient applies to the notifier it describes, not to
                // this cached object.
                _effluentStockDataChangedNotifierDescription = _effluentStockDataChangedNotifierDescription ?? new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.Transient);
                return _effluentStockDataChangedNotifierDescription;
            }
        }
    }
}
