/*
 * Keyed store of Harvest objects by Id, as filled by HarvestLoader.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using System;

    public class Harvests
    {
        private readonly Dictionary<Guid, Harvest> _harvests;

        public Harvests()
        {
            this._harvests = new Dictionary<Guid, Harvest>();
        }

        public void Add(Harvest harvest)
        {
            // Throws ArgumentException on a duplicate Id.
            this._harvests.Add(harvest.Id, harvest);
        }

        public Harvest Get(Guid id)
        {
            // Throws KeyNotFoundException for an unknown Id, unlike Supplies.Get and Units.Get,
            // which return null.
            return this._harvests[id];
        }

        public List<Harvest> Content
        {
            get
            {
                // Builds a new list on each call, holding the same Harvest references as the
                // dictionary.
                return this._harvests.Values.ToList();
            }
        }

        public HashSet<Guid> HarvestIds
        {
            get
            {
                return new HashSet<Guid>(this._harvests.Keys);
            }
        }
    }
}
