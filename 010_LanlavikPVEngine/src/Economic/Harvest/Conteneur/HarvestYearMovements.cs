/*
 * Indexes harvest movements in three nested levels, by harvest, then harvest year, then item kind,
 * so callers can fetch one slice without scanning everything. Movements.Add creates any missing
 * level on first use and passes each movement down to an ItemKindMovements. That leaf keeps one
 * flat list in insertion order and one list per kind, both holding the same Movement references.
 * Every lookup returns null, not an empty list, when a key was never added, and the Movements.Get
 * overloads pass that null on. Returned lists are the live internal lists, so a caller that
 * changes them changes the index.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic.Harvest.Conteneur
{
    /// <summary>
    /// Middle level of the index: groups the movements of one harvest by harvest year.
    /// </summary>
    internal class HarvestYearMovements
    {
        private readonly Dictionary<HarvestYear, ItemKindMovements> _idxHarvestYear;

        public HarvestYearMovements()
        {
            _idxHarvestYear = new Dictionary<HarvestYear, ItemKindMovements>();
        }

        public void Add(Movement movement)
        {
            // The first movement seen for a year creates that year's bucket; later ones reuse it.
            if(!_idxHarvestYear.ContainsKey(movement.HarvestYear))
            {
                _idxHarvestYear[movement.HarvestYear] = new ItemKindMovements();
            }

            _idxHarvestYear[movement.HarvestYear].Add(movement);
        }

        /// <summary>
        /// Returns null when no movement was added for this year.
        /// </summary>
        public ItemKindMovements Get(HarvestYear harvestYear)
        {
            ItemKindMovements res;
            _idxHarvestYear.TryGetValue(harvestYear, out res);
            return res;
        }
    }


    /// <summary>
    /// Leaf level of the index: movements of one harvest and year, kept both all together and split
    /// by kind.
    /// </summary>
    internal class ItemKindMovements
    {
        private readonly Dictionary<ItemKind, List<Movement>> _idxItemKind;
        /// <summary>
        /// Every movement goes here, whatever its kind, and also into exactly one per-kind list in
        /// _idxItemKind.
        /// </summary>
        private readonly List<Movement> _content;

        public ItemKindMovements()
        {
            _idxItemKind = new Dictionary<ItemKind, List<Movement>>();
            _content = new List<Movement>();
        }

        /// <summary>
        /// This is the live list, not a copy.
        /// </summary>
        public List<Movement> Content
        {
            get
            {
                return _content;
            }
        }

        public void Add(Movement movement)
        {
            _content.Add(movement);

            if(!_idxItemKind.ContainsKey(movement.Kind))
            {
                _idxItemKind[movement.Kind] = new List<Movement>();
            }

            _idxItemKind[movement.Kind].Add(movement);
        }

        /// <summary>
        /// Returns null when no movement of this kind was added.
        /// </summary>
        public List<Movement> Get(ItemKind kind)
        {
            List<Movement> res;
            _idxItemKind.TryGetValue(kind, out res);
            return res;
        }
    }

    /// <summary>
    /// Top of the index, keyed by harvest; keys match through the key types' own equality.
    /// </summary>
    public class Movements
    {
        private readonly Dictionary<Utility.Harvest, HarvestYearMovements> _content;

        public Movements()
        {
            _content = new Dictionary<Utility.Harvest, HarvestYearMovements>();
        }

        public void Add(Movement movement)
        {
            if(!_content.ContainsKey(movement.Harvest))
            {
                _content[movement.Harvest] = new HarvestYearMovements();
            }

            _content[movement.Harvest].Add(movement);
        }

        private HarvestYearMovements Get(Utility.Harvest harvest)
        {
            HarvestYearMovements res;
            _content.TryGetValue(harvest, out res);
            return res;
        }

        /// <summary>
        /// Chains the harvest and year lookups and returns null if either level is missing.
        /// </summary>
        private ItemKindMovements GetIKM(Utility.Harvest harvest, HarvestYear harvestYear)
        {
            var hym = Get(harvest);

            if(hym == null)
            {
                return null;
            }

            return hym.Get(harvestYear);
        }

        /// <summary>
        /// Returns the movements of every kind for this harvest and year, or null when there are
        /// none.
        /// </summary>
        public List<Movement> Get(Utility.Harvest harvest, HarvestYear harvestYear)
        {
            var ikm = GetIKM(harvest, harvestYear);

            if(ikm == null)
            {
                return null;
            }

            return ikm.Content;
        }

        /// <summary>
        /// Returns null when the harvest, the year or the kind has no movements.
        /// </summary>
        public List<Movement> Get(Utility.Harvest harvest, HarvestYear harvestYear, ItemKind kind)
        {
            var ikm = GetIKM(harvest, harvestYear);

            if(ikm == null)
            {
                return null;
            }

            return ikm.Get(kind);
        }

        /// <summary>
        /// Returns the live key collection, so adding a movement while it is being enumerated makes
        /// the enumeration throw.
        /// </summary>
        public IEnumerable<Utility.Harvest> Harvests()
        {
            return _content.Keys;
        }
    }
}
