/*
 * Guid-keyed lookup filter for company staff, with company and farm group id lists, an optional
 * harvest year and several bool switches.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    public class LookupCompanyLaborFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        /// <summary>
        /// Both id lists default to null, not to empty lists.
        /// </summary>
        public List<Guid> CompanyIds { get; set; }

        public bool IsAssociatedToFertiAdviceClosed { get; set; }

        /// <summary>
        /// Because this is nullable, an unset value stays null and is distinct from Guid.Empty.
        /// </summary>
        public Guid? HarvestYearId { get; set; }

        public bool UsersOnly { get; set; }

        public bool OrganizationIncluded { get; set; }

        public bool DisplayOnlyVisibleInList { get; set; }
    

        public List<Guid> FarmGroupIds { get; set; }
    }
}
