/*
 * Holds one shared object description for each supply kind (other supply, seed, fertilizer,
 * phyto), for the notifier that carries that kind's business filter events. Each getter creates
 * its description on first read and returns the same instance afterwards, so every caller that
 * resolves the notifier through a given property uses the same description. All four are declared
 * with per-view scope.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Seed;

namespace Lanlavik.PV.Core.Supply
{
    public class SupplyBusinessFilterNotifierDescriptions
    {
        /// <summary>
        /// Stays null until the property below is first read, and nothing else in this class
        /// assigns it.
        /// </summary>
        private static ObjectDescription<UINotifier<OtherSupplyBusinessFilterNotifierEventArgs>> _otherSupplyBusinessFilterNotifierDescription;
        public static ObjectDescription<UINotifier<OtherSupplyBusinessFilterNotifierEventArgs>> OtherSupplyBusinessFilterNotifierDescription
        {
            get
            {
                // The null check is the only guard, and the field is never cleared in this class,
                // so later reads skip creation.
                if (_otherSupplyBusinessFilterNotifierDescription == null)
                {
                    _otherSupplyBusinessFilterNotifierDescription = new ObjectDescription<UINotifier<OtherSupplyBusinessFilterNotifierEventArgs>>(ObjectScope.PerViewScope);
                }

                return _otherSupplyBusinessFilterNotifierDescription;
            }
        }

        private static ObjectDescription<UINotifier<SeedBusinessFilterNotifierEventArgs>> _seedBusinessFilterNotifierDescription;
        public static ObjectDescription<UINotifier<SeedBusinessFilterNotifierEventArgs>> SeedBusinessFilterNotifierDescription
        {
            get
            {
                if (_seedBusinessFilterNotifierDescription == null)
                {
                    _seedBusinessFilterNotifierDescription = new ObjectDescription<UINotifier<SeedBusinessFilterNotifierEventArgs>>(ObjectScope.PerViewScope);
                }

                return _seedBusinessFilterNotifierDescription;
            }
        }

        /// <summary>
        /// Unlike the two above, these names drop the word Filter, but the event args type is still
        /// the fertilizer business filter one.
        /// </summary>
        private static ObjectDescription<UINotifier<FertilizerBusinessFilterNotifierEventArgs>> _fertilizerBusinessNotifierDescription;
        public static ObjectDescription<UINotifier<FertilizerBusinessFilterNotifierEventArgs>> FertilizerBusinessNotifierDescription
        {
            get
            {
                if (_fertilizerBusinessNotifierDescription == null)
                {
                    _fertilizerBusinessNotifierDescription = new ObjectDescription<UINotifier<FertilizerBusinessFilterNotifierEventArgs>>(ObjectScope.PerViewScope);
                }

                return _fertilizerBusinessNotifierDescription; 
            }
        }

        /// <summary>
        /// Follows the same create-once pattern for the phyto business filter event args.
        /// </summary>
        private static ObjectDescription<UINotifier<PhytoBusinessFilterNotifierEventArgs>> _phytoBusinessNotifierDescription;
        public static ObjectDescription<UINotifier<PhytoBusinessFilterNotifierEventArgs>> PhytoBusinessNotifierDescription
        {
            get
            {
                if (_phytoBusinessNotifierDescription == null)
                {
                    _phytoBusinessNotifierDescription = new ObjectDescription<UINotifier<PhytoBusinessFilterNotifierEventArgs>>(ObjectScope.PerViewScope);
                }

                return _phytoBusinessNotifierDescription;
            }
        }
    }
}
