/*
 * Keyed store of Supply objects by Id, as filled by SupplyLoader.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using System;

    public class Supplies
    {
        private readonly Dictionary<Guid, Supply> _supplies;

        public Supplies()
        {
            this._supplies = new Dictionary<Guid, Supply>();
        }

        public void Add(Supply supply)
        {
            // Throws ArgumentException on a duplicate Id.
            this._supplies.Add(supply.Id, supply);
        }

        public Supply Get(Guid id)
        {
            Supply supply;
            // TryGetValue leaves supply null for an unknown Id, so callers must check the result.
            this._supplies.TryGetValue(id, out supply);
			return supply;
        }

        public List<Supply> Content
        {
            get
            {
                // Builds a new list on each call; the Supply objects are shared with the
                // dictionary.
                return this._supplies.Values.ToList();
            }
        }

        public HashSet<Guid> SupplyIds
        {
            get
            {
                // Returns a copy, so changing it does not affect the stored supplies.
                return new HashSet<Guid>(this._supplies.Keys);
            }
        }

    }
}
