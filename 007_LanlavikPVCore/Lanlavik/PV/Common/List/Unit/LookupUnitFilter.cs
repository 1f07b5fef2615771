using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    public class LookupUnitFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public string CodeToLoad { get; set; }

        public UnitUsageKinds UnitUsageKinds { get; set; }

        public object UnitVisibility { get; set; }

        public UnitKinds UnitKinds { get; set; }
    

        /// <summary>Most items the lookup's extended selection may hold; null for no limit.</summary>
        public int? FilterExtendedSelectionCountMax { get; set; }

        /// <summary>Whether the lookup's footer tells of what the user may add.</summary>
        public bool HasFooterNotifier { get; set; }

        /// <summary>The units shown even where the other criteria leave them out.</summary>
        public List<Guid> IdsToDisplay { get; set; }

        /// <summary>The analysis datum whose units are asked for.</summary>
        public int? AnalysisDataId { get; set; }

        /// <summary>The supply unit asked for (purchase, stocking...); null for any.</summary>
        public Lanlavik.PV.Common.Supply.SupplyUnitKind? SupplyUnitKind { get; set; }

        /// <summary>Which screen's field opened the lookup (told apart by the screen).</summary>
        public int SenderId { get; set; }
    }
}
