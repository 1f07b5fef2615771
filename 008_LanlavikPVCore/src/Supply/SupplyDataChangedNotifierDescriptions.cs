/*
 * Provides four lazily created object descriptions for data-changed notifiers, one each for seed,
 * fertilizer, phyto and active substance. All four share the DataChangedNotifierEventArgs type, so
 * the type alone cannot tell them apart; the description instance a caller resolves with decides
 * which notifier it gets. Each property builds its description with per-view scope on first read
 * and returns that same instance afterwards.
 */
using Lanlavik.PV.Common;
using Lanlavik.ComponentModel;
namespace Lanlavik.PV.Core.Supply
{
    public static class SupplyDataChangedNotifierDescriptions
    {
        /// <summary>
        /// Null until SeedDataChangedNotifierDescription is first read, and only that getter
        /// assigns it.
        /// </summary>
        private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _seedDataChangedNotifierDescription;
        public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> SeedDataChangedNotifierDescription
        {
            get
            {
                if (_seedDataChangedNotifierDescription == null)
                {
                    // Created once, so a second read finds the field set and returns the existing
                    // description, which keeps the seed description the same object for every
                    // caller.
                    _seedDataChangedNotifierDescription = new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.PerViewScope);
                }

                return _seedDataChangedNotifierDescription;
            }
        }

        private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _fertilizerDataChangedNotifierDescription;
        public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> FertilizerDataChangedNotifierDescription
        {
            get
            {
                if (_fertilizerDataChangedNotifierDescription == null)
                {
                    _fertilizerDataChangedNotifierDescription = new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.PerViewScope);
                }

                return _fertilizerDataChangedNotifierDescription;
            }
        }

        private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _phytoDataChangedNotifierDescription;
        public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> PhytoDataChangedNotifierDescription
        {
            get
            {
                if (_phytoDataChangedNotifierDescription == null)
                {
                    _phytoDataChangedNotifierDescription = new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.PerViewScope);
                }

                return _phytoDataChangedNotifierDescription;
            }
        }

        /// <summary>
        /// Active substance is the only entry here that has no business filter counterpart in
        /// SupplyBusinessFilterNotifierDescriptions.
        /// </summary>
        private static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> _activeSubstanceDataChangedNotifierDescription;
        public static ObjectDescription<UINotifier<DataChangedNotifierEventArgs>> ActiveSubstanceDataChangedNotifierDescription
        {
            get
            {
                if (_activeSubstanceDataChangedNotifierDescription == null)
                {
                    _activeSubstanceDataChangedNotifierDescription = new ObjectDescription<UINotifier<DataChangedNotifierEventArgs>>(ObjectScope.PerViewScope);
                }

                return _activeSubstanceDataChangedNotifierDescription;
            }
        }
    }
}
