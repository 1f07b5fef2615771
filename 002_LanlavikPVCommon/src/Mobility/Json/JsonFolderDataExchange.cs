/*
 * Holds one list per concept exchanged with the mobile application in a synchronisation folder, as
 * a plain data carrier with no logic. No list is created here, so any list the JSON omits stays
 * null and every reader must test for that. Intervention data is flat: each child concept,
 * including the plot-level equipment, harvest, harvest movement, labour and supply records, sits
 * in its own list instead of being nested as JsonCompleteIntervention nests them. Elements of
 * different lists are related only through the ids they carry, so nothing here keeps them
 * consistent.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>
    /// The content of a mobile synchronisation folder ("folder data exchange"): one list per concept.
    /// Every public property is a list (the comparer of 023 reads them all as IList).
    /// </summary>
    public class JsonFolderDataExchange
    {
        /// <summary>
        /// A list like every other member, so the settings arrive in the same shape as the data
        /// rows; nothing here limits it to one element.
        /// </summary>
        public List<JsonSetting> Settings { get; set; }

        public List<JsonUnit> Units { get; set; }

        public List<JsonCropVegetativeStage> CropVegetativeStages { get; set; }

        public List<JsonInterventionDocument> InterventionDocuments { get; set; }

        /// <summary>
        /// Plain JsonInterventionEquipment rows, not the Complete variant, because children are
        /// kept flat in this exchange.
        /// </summary>
        public List<JsonInterventionEquipment> InterventionEquipments { get; set; }

        public List<JsonInterventionHarvest> InterventionHarvests { get; set; }

        public List<JsonInterventionLabour> InterventionLabours { get; set; }

        /// <summary>
        /// The plot-level lists refer to interventions and plots only by the ids their elements
        /// carry.
        /// </summary>
        public List<JsonInterventionPlotEquipment> InterventionPlotEquipments { get; set; }

        public List<JsonInterventionPlotHarvestMovement> InterventionPlotHarvestMovements { get; set; }

        public List<JsonInterventionPlotHarvest> InterventionPlotHarvests { get; set; }

        public List<JsonInterventionPlotLabour> InterventionPlotLabours { get; set; }

        public List<JsonInterventionPlotSupply> InterventionPlotSupplies { get; set; }

        public List<JsonInterventionPlot> InterventionPlots { get; set; }

        public List<JsonInterventionSupply> InterventionSupplies { get; set; }

        public List<JsonIntervention> Interventions { get; set; }

        public List<JsonItemSupplyInventory> ItemSupplyInventories { get; set; }

        public List<JsonItemSupplyInvoice> ItemSupplyInvoices { get; set; }

        public List<JsonOperationEquipment> OperationEquipments { get; set; }

        public List<JsonOperationLabour> OperationLabours { get; set; }

        public List<JsonOperationSupplyFamily> OperationSupplyFamilies { get; set; }

        public List<JsonSupply> Supplies { get; set; }

        public List<JsonSupplyInventory> SupplyInventories { get; set; }

        public List<JsonSupplyInvoice> SupplyInvoices { get; set; }

        public List<JsonSupplyRiskPhrase> SupplyRiskPhrases { get; set; }

        public List<JsonSupplyToxicity> SupplyToxicities { get; set; }

        /// <summary>
        /// Spelt Workfiles while its element type is JsonWorkFile; with default settings a
        /// serializer uses the property name as the key.
        /// </summary>
        public List<JsonWorkFile> Workfiles { get; set; }

        /// <summary>
        /// A second alphabetical run of concepts starts here; with default settings, declaration
        /// order is the order in which keys are written. Unlike its neighbours, this name has a
        /// Collection suffix.
        /// </summary>
        public List<JsonBotanicalSpecies> BotanicalSpeciesCollection { get; set; }

        public List<JsonBuryingDelay> BuryingDelays { get; set; }

        public List<JsonBuryingMode> BuryingModes { get; set; }

        public List<JsonCampaign> Campaigns { get; set; }

        public List<JsonCrop> Crops { get; set; }

        public List<JsonEquipmentFamily> EquipmentFamilies { get; set; }

        public List<JsonEquipment> Equipments { get; set; }

        public List<JsonFarmingPractice> FarmingPractices { get; set; }

        public List<JsonFarm> Farms { get; set; }

        public List<JsonFertiAdvice> FertiAdvices { get; set; }

        public List<JsonFertilizer> Fertilizers { get; set; }

        public List<JsonHarvest> Harvests { get; set; }

        public List<JsonLabourTeam> LabourTeams { get; set; }

        public List<JsonLabour> Labours { get; set; }

        /// <summary>
        /// An ordinary list of JsonLastSyncServerVersion; nothing here orders it or limits it to a
        /// single entry.
        /// </summary>
        public List<JsonLastSyncServerVersion> LastSyncServerVersions { get; set; }

        public List<JsonMileosTechnician> MileosTechnicians { get; set; }

        public List<JsonMovementInvoice> MovementInvoices { get; set; }

        public List<JsonOperationCategory> OperationCategories { get; set; }

        public List<JsonOperationPrice> OperationPrices { get; set; }

        public List<JsonOperation> Operations { get; set; }

        public List<JsonPlantedGrape> PlantedGrapes { get; set; }

        public List<JsonPlotOADPhytoKind> PlotOADPhytoKinds { get; set; }

        public List<JsonPlot> Plots { get; set; }

        /// <summary>
        /// Uses the shared JsonConceptNonGere type, as RiskedSupplyMixtures does, so both lists
        /// carry the same shape of element.
        /// </summary>
        public List<JsonConceptNonGere> RiskPhraseRules { get; set; }

        public List<JsonRiskPhrase> RiskPhrases { get; set; }

        public List<JsonConceptNonGere> RiskedSupplyMixtures { get; set; }

        public List<JsonSeedOrigin> SeedOrigins { get; set; }

        public List<JsonSeed> Seeds { get; set; }

        public List<JsonSoilKind> SoilKinds { get; set; }

        public List<JsonSupplyBatchNumber> SupplyBatchNumbers { get; set; }

        public List<JsonSupplyFamily> SupplyFamilies { get; set; }

        public List<JsonSupplyFamilyType> SupplyFamilyTypes { get; set; }

        public List<JsonSupplyStock> SupplyStocks { get; set; }

        public List<JsonSurfaceType> SurfaceTypes { get; set; }

        public List<JsonTargetFamily> TargetFamilies { get; set; }

        public List<JsonTarget> Targets { get; set; }

        public List<JsonThird> Thirds { get; set; }

        public List<JsonToxicity> Toxicities { get; set; }

        /// <summary>
        /// The four Used lists share JsonUsedConcept; only the property, not the element type,
        /// tells which concept an element refers to.
        /// </summary>
        public List<JsonUsedConcept> UsedCrops { get; set; }

        public List<JsonUsedConcept> UsedHarvests { get; set; }

        public List<JsonUsedConcept> UsedOperations { get; set; }

        public List<JsonUsedConcept> UsedSupplies { get; set; }

        public List<JsonUse> Uses { get; set; }

        public List<JsonVariety> Varieties { get; set; }

        public List<JsonVegetativeStage> VegetativeStages { get; set; }
    }
}
