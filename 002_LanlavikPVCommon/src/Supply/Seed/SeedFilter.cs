/*
 * Carries the seed query criteria: its settings, an optional variety and whether only used seeds
 * are loaded.
 */
using System;

namespace Lanlavik.PV.Common.Supply.Seed
{
    /// <summary>Filter of the seeds.</summary>
    public class SeedFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public SeedFilterSettings SeedFilterSettings { get; set; }

        public Guid? VarietyId { get; set; }

        public bool OnlyLoadUsed { get; set; }
    }
}
