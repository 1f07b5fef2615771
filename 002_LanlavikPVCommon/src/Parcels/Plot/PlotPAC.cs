/*
 * Carries one plot's CAP declaration answers as plain settable properties with no logic. Most
 * members are nullable, so null means no answer is stored, which is distinct from false or 0.
 */
namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The CAP declaration of a plot (PV.PlotPAC) as the queries name its columns.</summary>
    public class PlotPAC
    {
        /// <summary>
        /// PlotPACId is nullable, so an instance can exist before it has an id of its own.
        /// </summary>
        public System.Guid? PlotPACId { get; set; }

        // Declaration answers of the plot (the plot rule gives them their defaults).
        public int? IAEKindId { get; set; }

        public int? HempCultivationDestinationId { get; set; }

        public int? InterplantingCoverId { get; set; }

        public int? OrchardPlantingDateId { get; set; }

        public int? PloughingPeriodId { get; set; }

        /// <summary>
        /// SecondaryPACCropId is stored apart from PACCropId and from the three numbered
        /// interplanting crop ids, and each of them is its own nullable Guid.
        /// </summary>
        public System.Guid? SecondaryPACCropId { get; set; }

        public decimal? SIEBorderLength { get; set; }

        public string PRVCommitment { get; set; }

        public SeedDestination SeedDestination { get; set; }

        public OrganicFarmingInvolve OrganicFarmingInvolve { get; set; }

        public Agroforestry Agroforestry { get; set; }

        public bool? IsAnnualCropsManaged { get; set; }

        public bool? IsCertifiedSeed { get; set; }

        public bool? IsCropForDehydratation { get; set; }

        public bool? IsDeclaredAsIAE { get; set; }

        public bool? IsFarmerSeed { get; set; }

        public bool? IsGrassSystemMeasureTargetArea { get; set; }

        public bool? IsOrganicFarmingManaged { get; set; }

        public bool? IsOrganicMarketManaged { get; set; }

        public bool? IsSeedDestination { get; set; }

        public bool? IsUkraineExemption { get; set; }

        public bool? IsUnderCoverAllYearCultivated { get; set; }

        public bool? IsUnderCoverPartYearCultivated { get; set; }

        public bool? IsUnderForestCover { get; set; }

        /// <summary>
        /// The flags MAECTarget1 to MAECTarget3 and the strings MAEC1 to MAEC3 are separate
        /// members. Nothing in this class ties flag n to string n, so code that reads one with the
        /// other has to pair them by number itself.
        /// </summary>
        public bool? MAECTarget1 { get; set; }

        public bool? MAECTarget2 { get; set; }

        public bool? MAECTarget3 { get; set; }

        public bool? MandatoryReimplantation { get; set; }

        public bool? NonUseOfPhyto { get; set; }

        public bool? PPConversion { get; set; }

        public bool? PPPlowing { get; set; }

        public System.Guid? PACCropId { get; set; }

        public System.Guid? PACSpecificationId { get; set; }

        public System.Guid? PACAssociatedPlotSpecificationId { get; set; }

        /// <summary>
        /// The interplanting crops have three fixed slots, so this class cannot hold a fourth crop
        /// without a new property.
        /// </summary>
        public System.Guid? InterplantingPACCrop1Id { get; set; }

        public System.Guid? InterplantingPACCrop2Id { get; set; }

        public System.Guid? InterplantingPACCrop3Id { get; set; }

        public string MAEC1 { get; set; }

        public string MAEC2 { get; set; }

        public string MAEC3 { get; set; }

        /// <summary>Number of the plot in its PAC islet.</summary>
        public int? PACNumber { get; set; }
    }
}
