/*
 * Indexes harvest rows twice on each Add: by a support id and economic item id pair, and by the
 * Support instance. Both Get overloads return the stored list itself, or null when the key is
 * absent. Content walks the id-pair index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportHarvests
    {
        private readonly Dictionary<Support, List<ActionSupportHarvest>> _idxSupport;
        private readonly Dictionary<ActionSupportHarvestKey, List<ActionSupportHarvest>> _content;

        public IEnumerable<ActionSupportHarvest> Content => _content.Values.SelectMany(item => item);

        public ActionSupportHarvests()
        {
            _content = new Dictionary<ActionSupportHarvestKey, List<ActionSupportHarvest>>();
            _idxSupport = new Dictionary<Support, List<ActionSupportHarvest>>();
        }
        public void Add(ActionSupportHarvest toAdd)
        {
            // Reading Support.Id and EconomicItem.Id here means a row missing either throws before
            // either index is touched.
            var key = new ActionSupportHarvestKey(toAdd.Support.Id, toAdd.EconomicItem.Id);

            if (!_content.ContainsKey(key))
            {
                _content[key] = new List<ActionSupportHarvest>();
            }

            _content[key].Add(toAdd);

            // This index uses the Support object as key, so matching follows Support's own
            // equality.
            if (!_idxSupport.ContainsKey(toAdd.Support))
            {
                _idxSupport[toAdd.Support] = new List<ActionSupportHarvest>();
            }

            _idxSupport[toAdd.Support].Add(toAdd);
        }

        /// <summary>
        /// Unlike ActionSupportEquipments.Get, the support id comes first here.
        /// </summary>
        public List<ActionSupportHarvest> Get(Guid supportId, Guid economicItemId)
        {
            var key = new ActionSupportHarvestKey(supportId, economicItemId);

            _content.TryGetValue(key, out var result);

            return result;
        }

        public List<ActionSupportHarvest> Get(Support support)
        {
            _idxSupport.TryGetValue(support, out var result);
            return result;
        }

        /// <summary>
        /// Keys match when both Guids match, and they hash through a Tuple of the same pair.
        /// </summary>
        private struct ActionSupportHarvestKey(Guid supportId, Guid economicItemId)
        {
            private readonly Guid _supportId = supportId;
            private readonly Guid _economicItemId = economicItemId;

            public override int GetHashCode()
            {
                return Tuple.Create(_supportId, _economicItemId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is ActionSupportHarvestKey key && _supportId.Equals(key._supportId) && _economicItemId.Equals(key._economicItemId);
            }
        }
    }
}
