using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>Filter of the harvests a lookup list offers: ids, a text in the name, the harvests used by the actions of
    /// a harvest year and farm groups, botanical species, kinds, visible and hidden ones (both shown by default).</summary>
    public class LookupHarvestFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {

        /// <summary>Only the harvests of the actions of the harvest year and farm groups.</summary>
        public bool UsedActionOnly { get; set; }

        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        /// <summary>Botanical species asked for; null for all.</summary>
        public List<int> BotanicalSpeciesIds { get; set; }

        /// <summary>Kinds asked for; None for all.</summary>
        public HarvestKinds HarvestKinds { get; set; }

        public bool ShowVisible { get; set; } = true;

        public bool ShowHidden { get; set; } = true;

        /// <summary>Whether the lookup shows its filter.</summary>
        public bool IsFilterShown { get; set; }

        /// <summary>The kind of input the lookup is opened from.</summary>
        public Lanlavik.PV.Common.Lookup.InputKinds InputKind { get; set; }

        /// <summary>Harvests never shown.</summary>
        public HashSet<Guid> ToHide { get; set; }

        /// <summary>The farm group whose use of the harvests is shown (the harvests it uses are marked used); null: no use
        /// marked.</summary>
        public Guid? ShowUsageFarmGroupId { get; set; }
    }
}
