using System;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// How plots of a new harvest year are generated (PV.ParcelsGenerationSettings): from what source, keeping crops
    /// and SIE or not, whether the new year becomes the current one and realized actions are taken again.
    /// </summary>
    public class ParcelsGenerationSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public ParcelsGenerationSource Source { get; set; }

        /// <summary>1 when the crops are kept.</summary>
        public short IsCropsKept { get; set; }

        public short IsNewHarvestYearBecomeCurrent { get; set; }

        public short IsSIEKept { get; set; }

        public bool IsRetakeRealizedActions { get; set; }

        /// <summary>The harvest year the plots are generated from.</summary>
        public Guid PlotSourceHarvestYearId { get; set; }

        /// <summary>The harvest year the islets are generated from.</summary>
        public Guid IsletSourceHarvestYearId { get; set; }

        /// <summary>The harvest year generated.</summary>
        public Guid DestinationHarvestYearId { get; set; }
    }
}
