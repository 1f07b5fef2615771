/*
 * Supplies lazily created object descriptions for the supply, target and active substance footer
 * notifiers, each typed by its own event args. Unlike the business filter and data-changed
 * descriptions, these use per-context scope instead of per-view scope. Each getter creates its
 * description on first read and returns the same instance afterwards.
 */
using Lanlavik.PV.Common;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Supply
{
    public static class SupplyFooterNotifierDescriptions
    {
        /// <summary>
        /// Assigned only by the getter below, on its first read.
        /// </summary>
        private static ObjectDescription<UINotifier<SupplyFooterNotifierEventArgs>> _supplyFooterNotifierDescription;
        public static ObjectDescription<UINotifier<SupplyFooterNotifierEventArgs>> SupplyFooterNotifierDescription
        {
            get
            {
                if (_supplyFooterNotifierDescription == null)
                {
                    _supplyFooterNotifierDescription = new ObjectDescription<UINotifier<SupplyFooterNotifierEventArgs>>(ObjectScope.PerContextScope);
                }

                return _supplyFooterNotifierDescription;
            }
        }

        /// <summary>
        /// The target footer args carry a CancelAdd flag on top of the base footer data.
        /// </summary>
        private static ObjectDescription<UINotifier<TargetFooterNotifierEventArgs>> _targetFooterNotifierDescription;
        public static ObjectDescription<UINotifier<TargetFooterNotifierEventArgs>> TargetFooterNotifierDescription
        {
            get
            {
                if (_targetFooterNotifierDescription == null)
                {
                    _targetFooterNotifierDescription = new ObjectDescription<UINotifier<TargetFooterNotifierEventArgs>>(ObjectScope.PerContextScope);
                }

                return _targetFooterNotifierDescription;
            }
        }

        /// <summary>
        /// Follows the same create-once pattern, keyed to the active substance footer args type.
        /// </summary>
        private static ObjectDescription<UINotifier<ActiveSubstanceFooterNotifierEventArgs>> _activeSubstanceFooterNotifierDescription;
        public static ObjectDescription<UINotifier<ActiveSubstanceFooterNotifierEventArgs>> ActiveSubstanceFooterNotifierDescription
        {
            get
            {
                if (_activeSubstanceFooterNotifierDescription == null)
                {
                    _activeSubstanceFooterNotifierDescription = new ObjectDescription<UINotifier<ActiveSubstanceFooterNotifierEventArgs>>(ObjectScope.PerContextScope);
                }

                return _activeSubstanceFooterNotifierDescription;
            }
        }
    }
}
