using System;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>A unit as listed in lookups.</summary>
    public class LookupUnit
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Symbol shown after a value, e.g. "t" or "ha".</summary>
        public string Symbol { get; set; }

        /// <summary>Kind of the unit (mass, volume, surface...); units convert only within one kind.</summary>
        public UnitKinds UnitKinds { get; set; }

        /// <summary>Factor to the base unit of the kind.</summary>
        public decimal Conversion { get; set; }

        public string UnitKindName { get; set; }

        public int UnitKindOrder { get; set; }

        public UnitUsageKinds UnitUsages { get; set; }

        public UnitSystemKind UnitSystemKind { get; set; }

        public string Code { get; set; }

        public Guid ReferentialUnitId { get; set; }

        public bool IsReferential { get; set; }

        public UnitVisibilityKind UnitVisibility { get; set; }

        public List<int> AnalysisDataIds { get; set; }
    }
}
