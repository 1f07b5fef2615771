using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>A list of Unit.</summary>
    public class UnitCollection : List<Unit>
    {
        public UnitCollection()
        {
        }

        public UnitCollection(IEnumerable<Unit> items)
            : base(items)
        {
        }

        /// <summary>The units given, with room for at least <paramref name="capacity"/> of them (0: just enough).</summary>
        public UnitCollection(IEnumerable<Unit> items, int capacity)
            : base(items)
        {
            if (capacity > Capacity)
                Capacity = capacity;
        }
    }
}
