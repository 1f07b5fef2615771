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
    }
}
