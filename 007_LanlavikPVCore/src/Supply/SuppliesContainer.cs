namespace Lanlavik.PV.Core.Supply
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::Lanlavik.PV.Common.Supply;

    /// <summary>
    /// Class to store TargetCultureSupplies
    /// </summary>
    public class SuppliesContainer
    {
        /// <summary>
        /// Private collection of Supplies.
        /// </summary>
        private Dictionary<Guid, LookupSupply> _dicSupplies;

        /// <summary>
        /// Initializes a new instance of the <see cref="SuppliesContainer" /> class.
        /// </summary>
        public SuppliesContainer()
        {
            // The container is keyed by supply id, so each id can appear at most once.
            this._dicSupplies = new Dictionary<Guid, LookupSupply>();
        }

        /// <summary>
        /// Gets supplies content
        /// </summary>
        public List<LookupSupply> Content
        {
            // Returns a new list on each call, so changing it does not change the container; the
            // order follows the dictionary and is not guaranteed.
            get { return this._dicSupplies.Values.ToList(); }
        }

        /// <summary>
        /// Gets the ids of Supplies container content
        /// </summary>
        public List<Guid> Ids
        {
            // Also a fresh copy on each call, separate from Content.
            get { return this._dicSupplies.Keys.ToList(); }
        }

        /// <summary>
        /// Add the supply.
        /// </summary>
        /// <param name="supply">The supply.</param>
        public void Add(LookupSupply supply)
        {
            // Dictionary.Add throws on a duplicate id, so the same supply cannot be added twice.
            this._dicSupplies.Add(supply.Id, supply);
        }

        /// <summary>
        /// Add the list of supplies
        /// </summary>
        /// <param name="supplies">List of supplies to add.</param>
        public void AddRange(List<LookupSupply> supplies)
        {
            // A duplicate id partway through throws after the earlier items have been added, so
            // the range is not added all-or-nothing.
            foreach (var supply in supplies)
            {
                this.Add(supply);
            }
        }

        /// <summary>
        /// Gets the supply associated with a ReferentialId.
        /// </summary>
        /// <param name="supplyId">The Id.</param>
        /// <returns>The ReferentialSupply object.</returns>
        internal LookupSupply Get(Guid supplyId)
        {
            // The indexer throws KeyNotFoundException for an unknown id rather than returning
            // null.
            return this._dicSupplies[supplyId];
        }
    }
}
