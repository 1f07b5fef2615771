using System;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>What a phyto product has beyond the supply description: its delays, its last date of use and what it may treat.</summary>
    public class PhytoDescription
    {
        /// <summary>Hours before anyone may go back into a field treated with it.</summary>
        public int? OutdoorReentryDelay { get; set; }

        /// <summary>Hours before anyone may go back into a treated greenhouse.</summary>
        public int? IndoorReentryDelay { get; set; }

        /// <summary>Days to wait after the application (before harvest).</summary>
        public int? DelayAfterApplication { get; set; }

        /// <summary>The last date the product may be used (its withdrawal).</summary>
        public DateTime? LastDateForUse { get; set; }

        public string Url { get; set; }

        /// <summary>1 when the product may treat seeds (column IsForSeedTreatment).</summary>
        public short IsAvailableForSeedTreatment { get; set; }

        /// <summary>1 when the product may be used in organic farming (column IsForBioTreatment).</summary>
        public short IsAvailableForBioTreatment { get; set; }

        /// <summary>The product is a parallel import of another one.</summary>
        public bool? IsParallelImport { get; set; }

        /// <summary>The product's name is a common name.</summary>
        public bool? IsCommonName { get; set; }
    }
}
