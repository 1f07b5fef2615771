/*
 * Holds a fertilizing plot's decision-support tool settings, mostly as nullable values so that an
 * unset option stays distinct from zero or false.
 */
using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Decision-support tool (OAD) settings of a fertilizing plot: the tool used for the nitrogen advice and its options.</summary>
    public class OADDescription
    {
        public Guid Id { get; set; }

        public bool? IsFarmstarEco { get; set; }

        public AbelioOptions? OADAbelioOption { get; set; }

        public string OADCode { get; set; }

        public int? OADCommandKindId { get; set; }

        /// <summary>
        /// Unlike most options here, this one and OADFarmstarRecoveryEstimateId are not nullable,
        /// so each always holds an enum value, the default one when never set.
        /// </summary>
        public FarmstarCropAssociated OADFarmstarCropAssociatedId { get; set; }

        public FarmstarRecoveryEstimate OADFarmstarRecoveryEstimateId { get; set; }

        public int? OADFarmstarVariety { get; set; }

        public Guid? OADFertilizingId { get; set; }

        public int? OADFertilizingWidth { get; set; }

        public bool? OADModulationFile { get; set; }

        public int? OADOrganicInputFrequencyNResult { get; set; }

        public bool? OADPlowing { get; set; }

        public int? OADSowingDensity { get; set; }

        public int? OADSpaceBetweenRanks { get; set; }

        public int? OADVarietyOutletId { get; set; }
    }
}
