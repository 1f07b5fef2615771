using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    public class LookupUnitFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public string CodeToLoad { get; set; }

        public UnitUsageKinds UnitUsageKinds { get; set; }

        /// <summary>The visibility flags a unit must all hold to be shown (All: any unit).</summary>
        public UnitVisibilityKind UnitVisibility { get; set; }

        public UnitKinds UnitKinds { get; set; }

        /// <summary>True when the lookup shows its footer's notifier (the add-a-unit link).</summary>
        public bool HasFooterNotifier { get; set; }
        /// <summary>The analysis datum whose units are asked (with the DataUnitKind usage: the units of that datum).</summary>
        public int AnalysisDataId { get; set; }

        /// <summary>Units shown whatever the other criteria (a unit already chosen that the criteria would hide).</summary>
        public HashSet<Guid> IdsToDisplay { get; set; }

        /// <summary>The units used by plots are shown read only.</summary>
        public bool IsPlotUsedIsReadOnly { get; set; }

        /// <summary>Which field of the screen opened the lookup (told apart by the screen).</summary>
        public int SenderId { get; set; }

        /// <summary>The kind of supply unit asked (purchase, supply, unit).</summary>
        public Lanlavik.PV.Common.Supply.SupplyUnitKind SupplyUnitKind { get; set; }
    

        /// <summary>Most items the lookup's extended selection may hold; null for no limit.</summary>
        public int? FilterExtendedSelectionCountMax { get; set; }
    }
}
