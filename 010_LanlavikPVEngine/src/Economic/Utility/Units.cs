/*
 * Keyed store of Unit objects by Id, filled by UnitLoader and queried by the harvest and supply
 * loaders.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System.Collections.Generic;
    using System;

    public class Units
	{
		private readonly Dictionary<Guid, Unit> _content;

		public Units()
		{
			this._content = new Dictionary<Guid, Unit>();
		}

		public void Add(Unit unit)
		{
			// The indexer replaces an existing entry instead of throwing, unlike Harvests and
			// Supplies.
			this._content[unit.Id] = unit;
		}

		public Unit Get(Guid id)
		{
			Unit unit;
			// Returns null for an unknown Id.
			this._content.TryGetValue(id, out unit);
			return unit;
		}
    }
}
