using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class LookupEquipmentFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public List<Guid> FarmGroupIds { get; set; }

        public bool UsedActionOnly { get; set; }

        public Guid HarvestYearId { get; set; }

        /// <summary>The equipments asked for (null: every equipment).</summary>
        public List<Guid> EquipmentIds { get; set; }

        /// <summary>The kinds of equipment shown (none: every kind).</summary>
        public Lanlavik.PV.Common.Equipment.EquipmentKindKinds EquipmentKindKinds { get; set; }

        /// <summary>The equipment being edited (Guid.Empty when none).</summary>
        public Guid CurrentEquipmentId { get; set; }

        /// <summary>The right on the company name column of the lookup.</summary>
        public Lanlavik.Rights.RightType CompanyNameOverrideRightType { get; set; }

        /// <summary>How the lookup is used.</summary>
        public Lanlavik.PV.Common.Lookup.InputKinds InputKind { get; set; }


        /// <summary>The lookup's filter panel is shown.</summary>
        public bool? IsFilterShown { get; set; }
    }
}
