using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>The changes of the farms an association goes through, one per farm, in the order the farms are first met.</summary>
    public class FarmChanges : IEnumerable<FarmChange>
    {
        private readonly List<FarmChange> _changes = new List<FarmChange>();

        private readonly Dictionary<Guid, FarmChange> _changesByFarmId = new Dictionary<Guid, FarmChange>();

        /// <summary>The change of the farm, created (nothing changed) the first time the farm is asked for.</summary>
        public FarmChange Get(Guid farmId)
        {
            if (!_changesByFarmId.TryGetValue(farmId, out FarmChange change))
            {
                change = new FarmChange { Id = farmId };
                _changesByFarmId.Add(farmId, change);
                _changes.Add(change);
            }
            return change;
        }

        public IEnumerator<FarmChange> GetEnumerator() => _changes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
