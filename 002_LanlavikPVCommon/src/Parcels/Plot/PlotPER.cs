/*
 * Holds one plot's Swiss PER values as settable properties with no logic. Every member except the
 * string ParcelNumber is nullable, so a value that was never set stays null.
 */
using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Swiss PER (proof of ecological performance) data of a plot (PV.PlotPER).</summary>
    public class PlotPER
    {
        public Guid? OFAGCropId { get; set; }

        public Guid? PreviousOrUndersownCropId { get; set; }

        public int? OFAGCropSowingKindId { get; set; }

        public int? PreviousOrUndersownCropSowingKindId { get; set; }

        public int? FruitTreeHighStalkNumber { get; set; }

        public int? IsolatedTreeNumber { get; set; }

        public int? ContractYear { get; set; }

        public bool? IsLandToBuild { get; set; }

        public Guid? NormCropId { get; set; }

        public int? StandardYield { get; set; }

        /// <summary>
        /// N and P are stored next to the IsNCalculated flag. This class does not compute N; it
        /// only keeps the value and the flag.
        /// </summary>
        public decimal? N { get; set; }

        public decimal? P { get; set; }

        public decimal? CustomYield { get; set; }

        public string ParcelNumber { get; set; }

        public bool? IsNCalculated { get; set; }
    }
}
