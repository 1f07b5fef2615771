/*
 * A plain data holder for one company specification: its identity and visibility, its
 * restrictions, fertilizer ceiling and excluded crops, its collaborative platform link with the
 * consented farm groups, and its subscription fields. It has no logic, so every collection and
 * reference property starts null until it is set.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>A specification (set of specs) of a company: ceilings, restricted substances and excluded crops.</summary>
    public class Specification
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid CompanyId { get; set; }

        public bool IsVisible { get; set; }

        public ActiveSubstanceRestrictionCollection ActiveSubstanceRestrictions { get; set; }

        public Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeiling FertiCeiling { get; set; }

        public CollabPlatform CollabPlatform { get; set; }

        public SpecificationParcelCreateMode SpecificationParcelCreateMode { get; set; }

        public List<ExcludedCrop> ExcludedCrops { get; set; }

        public System.Collections.Generic.List<Guid> ConsentedFarmGroupIds { get; set; }

        public DateTime? PlatformLinkingUTCDate { get; set; }

        public string SubscriptionCode { get; set; }

        public Guid? SubscriptionId { get; set; }
    }
}
