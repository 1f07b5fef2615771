using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupThirdFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public ThirdCategories ThirdCategories { get; set; }

        public bool FarmerMode { get; set; }

        public Guid CompanyId { get; set; }

        public List<Guid> CompanyIds { get; set; }

        public Guid FarmGroupId { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public bool UsedActionOnly { get; set; }

        public ThirdKinds ThirdKinds { get; set; }

        public bool LoadMobilePhone { get; set; }

        public bool UsedInCadastralPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }

        public bool IsUsedSpreadingUnitOnly { get; set; }

        public bool FarmExternalThird { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool NeedsNoneLabel { get; set; }

        /// <summary>The thirds already chosen (kept out of the choices offered).</summary>
        public List<Guid> AffectedThirds { get; set; }

        /// <summary>The start of the action the thirds are chosen for (the thirds active then).</summary>
        public DateTime? ActionStartingDate { get; set; }

        /// <summary>The end of the action the thirds are chosen for.</summary>
        public DateTime? ActionEndingDate { get; set; }

        /// <summary>The third being edited (Guid.Empty when none).</summary>
        public Guid CurrentThirdId { get; set; }

        /// <summary>The farm labors of the team chosen (null: no team filter).</summary>
        public ICollection<Guid> FarmLaborIds { get; set; }

        /// <summary>The kinds of farm labor shown (none: every kind).</summary>
        public Lanlavik.PV.Common.Third.FarmLabor.FarmLaborKinds FarmLaborKinds { get; set; }

        /// <summary>The start of the harvest year the thirds are chosen for.</summary>
        public DateTime? HarvestYearStartingDate { get; set; }

        /// <summary>The end of the harvest year the thirds are chosen for.</summary>
        public DateTime? HarvestYearEndingDate { get; set; }

        /// <summary>The thirds are filtered on the farm labor team chosen.</summary>
        public bool HasFarmLaborTeamFilter { get; set; }

        /// <summary>How the lookup is used (a lookup, the farmer's or a team member's input...).</summary>
        public Lanlavik.PV.Common.Lookup.InputKinds InputKind { get; set; }

        /// <summary>The lookup's filter panel is shown.</summary>
        public bool? IsFilterShown { get; set; }

        /// <summary>The number of thirds loaded is limited by the threshold.</summary>
        public bool RespectThreshold { get; set; }

        /// <summary>The lookup's footer offers no add command (the farm's technician lookups).</summary>
        public bool HideAddFooter { get; set; }
    }
}
