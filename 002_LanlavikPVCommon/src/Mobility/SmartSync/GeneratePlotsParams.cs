using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>What a smartphone asks for to generate a harvest year's plots from an existing one.</summary>
    public class GeneratePlotsParams
    {
        public Guid FarmGroupId { get; set; }

        public List<Guid> FarmIds { get; set; }

        /// <summary>The harvest year copied.</summary>
        public Guid FromHarvestYearId { get; set; }

        /// <summary>The year generated (created with the years between when missing).</summary>
        public int ToYearId { get; set; }

        /// <summary>Plots or islets copied.</summary>
        public ParcelsGenerationSource Source { get; set; }

        public bool IsCropsKept { get; set; }

        public bool IsSIEKept { get; set; }

        public bool IsRetakeRealizedActions { get; set; }

        /// <summary>Plots already on the year generated are deleted first (refused while they carry actions).</summary>
        public bool ShouldClearExistingPlots { get; set; }

        /// <summary>The year generated becomes the user's current one.</summary>
        public bool IsNewCurrentHarvestYear { get; set; }
    }
}
