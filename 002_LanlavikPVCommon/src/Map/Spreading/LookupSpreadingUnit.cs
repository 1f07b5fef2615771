using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A spreading unit as the lookups list it: its farm, islet reference and surface.</summary>
    public class LookupSpreadingUnit
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string FarmName { get; set; }

        public string IsletReference { get; set; }

        public decimal Surface { get; set; }
    }
}
