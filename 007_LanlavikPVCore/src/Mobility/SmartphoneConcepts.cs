namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Constantes pour l'envoi des informations de synchronisation Smartphone
    /// </summary>
    public static class SmartphoneConcepts
    {
        /// <summary>
        /// Synchronisation des données de classement
        /// </summary>
        public static readonly string Workfiles = "Workfiles";

        /// <summary>
        /// Synchronisation du niveau de version des tables serveurs
        /// </summary>
        public static readonly string LastSyncServerVersions = "LastSyncServerVersions";

        /// <summary>
        /// Synchronisation des délais d'enfouissement
        /// </summary>
        public static readonly string BuryingDelays = "BuryingDelays";

        /// <summary>
        /// Synchronisation des modes d'enfouissement
        /// </summary>
        public static readonly string BuryingModes = "BuryingModes";

        /// <summary>
        /// Synchronisation des campagnes
        /// </summary>
        public static readonly string Campaigns = "Campaigns";

        /// <summary>
        /// Synchronisation des cultures
        /// </summary>
        public static readonly string Crops = "Crops";

        /// <summary>
        /// Synchronisation des espèces botaniques
        /// </summary>
        public static readonly string BotanicalSpeciesCollection = "BotanicalSpeciesCollection";

        /// <summary>
        /// Synchronisation des cueillettes
        /// </summary>
        public static readonly string Harvests = "Harvests";

        /// <summary>
        /// Synchronisation des stades de cultures actuellement en cours
        /// </summary>
        public static readonly string CropVegetativeStages = "CropVegetativeStages";

        /// <summary>
        /// Synchronisation des familles de matériel
        /// </summary>
        public static readonly string EquipmentFamilies = "EquipmentFamilies";

        /// <summary>
        /// Synchronisation des matériels
        /// </summary>
        public static readonly string Equipments = "Equipments";

        /// <summary>
        /// Synchronisation des fermes
        /// </summary>
        public static readonly string Farms = "Farms";

        /// <summary>
        /// Synchronisation des mains d'oeuvre
        /// </summary>
        public static readonly string Labours = "Labours";

        /// <summary>
        /// Synchronisation des équipes
        /// </summary>
        public static readonly string LabourTeams = "LabourTeams";

        /// <summary>
        /// Synchronisation des catégories d'opérations actuellement affectées à des opérateurs (machine)
        /// </summary>
        public static readonly string OperationCategories = "OperationCategories";

        /// <summary>
        /// Synchronisation des opérations
        /// </summary>
        public static readonly string Operations = "Operations";

        /// <summary>
        /// Synchronisation des familles de produits des opérations
        /// </summary>
        public static readonly string OperationSupplyFamilies = "OperationSupplyFamilies";

        /// <summary>
        /// Synchronisation des mains d'oeuvre des opérations
        /// </summary>
        public static readonly string OperationLabours = "OperationLabours";

        /// <summary>
        /// Synchronisation des matériels des opérations
        /// </summary>
        public static readonly string OperationEquipments = "OperationEquipments";

        /// <summary>
        /// Synchronisation des parcelles
        /// </summary>
        public static readonly string Plots = "Plots";

        /// <summary>
        /// Synchronisation des réglages personnalisés
        /// </summary>
        public static readonly string Settings = "Settings";

        /// <summary>
        /// Synchronisation des produits
        /// </summary>
        public static readonly string Supplies = "Supplies";

        /// <summary>
        /// Synchronisation des engrais
        /// </summary>
        public static readonly string Fertilizers = "Fertilizers";

        /// <summary>
        /// Synchronisation des semences
        /// </summary>
        public static readonly string Seeds = "Seeds";

        /// <summary>
        /// Synchronisation des origines
        /// </summary>
        public static readonly string SeedOrigins = "SeedOrigins";

        /// <summary>
        /// Synchronisation des familles de produit
        /// </summary>
        public static readonly string SupplyFamilies = "SupplyFamilies";

        /// <summary>
        /// Synchronisation des types de matériels de la famille de produit
        /// </summary>
        public static readonly string SupplyFamilyTypes = "SupplyFamilyTypes";

        /// <summary>
        /// Synchronisation des surfaces de culture
        /// </summary>
        public static readonly string SurfaceTypes = "SurfaceTypes";

        /// <summary>
        /// Synchronisation des familles de cible
        /// </summary>
        public static readonly string TargetFamilies = "TargetFamilies";

        /// <summary>
        /// Synchronisation des cibles
        /// </summary>
        public static readonly string Targets = "Targets";

        /// <summary>
        /// Synchronisation des unités
        /// </summary>
        public static readonly string Units = "Units";

        /// <summary>
        /// Synchronisation des usages de produit
        /// </summary>
        public static readonly string Uses = "Uses";

        /// <summary>
        /// Synchronisation des stades de culture
        /// </summary>
        public static readonly string VegetativeStages = "VegetativeStages";

        /// <summary>
        /// Synchronisation des interventions
        /// </summary>
        public static readonly string Interventions = "Interventions";

        /// <summary>
        /// Synchronisation des documents des interventions
        /// </summary>
        public static readonly string InterventionDocuments = "InterventionDocuments";

        /// <summary>
        /// Synchronisation des parcelles des interventions
        /// </summary>
        public static readonly string InterventionPlots = "InterventionPlots";

        /// <summary>
        /// Synchronisation des application de produit
        /// </summary>
        public static readonly string InterventionSupplies = "InterventionSupplies";

        /// <summary>
        /// Synchronisation des récoltes
        /// </summary>
        public static readonly string InterventionHarvests = "InterventionHarvests";

        /// <summary>
        /// Synchronisation des main d'oeuvres des interventions
        /// </summary>
        public static readonly string InterventionLabours = "InterventionLabours";

        /// <summary>
        /// Synchronisation des matériels des interventions 
        /// </summary>
        public static readonly string InterventionEquipments = "InterventionEquipments";

        /// <summary>
        /// Synchronisation des applications de produits sur parcelle
        /// </summary>
        public static readonly string InterventionPlotSupplies = "InterventionPlotSupplies";

        /// <summary>
        /// Synchronisation des récoltes sur parcelle
        /// </summary>
        public static readonly string InterventionPlotHarvests = "InterventionPlotHarvests";

        /// <summary>
        /// Synchronisation des mains d'oeuvres sur parcelle
        /// </summary>
        public static readonly string InterventionPlotLabours = "InterventionPlotLabours";

        /// <summary>
        /// Synchronisation des matériels sur parcelle
        /// </summary>
        public static readonly string InterventionPlotEquipments = "InterventionPlotEquipments";

        /// <summary>
        /// Synchronisation des tiers
        /// </summary>
        public static readonly string Thirds = "Thirds";

        /// <summary>
        /// Synchronisation des mouvements des récoltes
        /// </summary>
        public static readonly string InterventionPlotHarvestMovements = "InterventionPlotHarvestMovements";

        /// <summary>
        /// Synchronisation des toxicités
        /// </summary>
        public static readonly string Toxicities = "Toxicities";

        /// <summary>
        /// Synchronisation des phrases de risques
        /// </summary>
        public static readonly string RiskPhrases = "RiskPhrases";

        /// <summary>
        /// Synchronisation des règles de phrases de risques
        /// </summary>
        public static readonly string RiskPhraseRules = "RiskPhraseRules";

        /// <summary>
        /// Synchronisation des mélanges à risques
        /// </summary>
        public static readonly string RiskSupplyMixtures = "RiskedSupplyMixtures";

        /// <summary>
        /// Synchronisation des toxicités de chaque produits
        /// </summary>
        public static readonly string SupplyToxicities = "SupplyToxicities";

        /// <summary>
        /// Synchronisation des phrases de risques de chaque produits
        /// </summary>
        public static readonly string SupplyRiskPhrases = "SupplyRiskPhrases";

        /// <summary>
        /// Synchronisation des cultures utilisés en intervention
        /// </summary>
        public static readonly string UsedCrops = "UsedCrops";

        /// <summary>
        /// Synchronisation des produits utilisés en intervention
        /// </summary>
        public static readonly string UsedSupplies = "UsedSupplies";

        /// <summary>
        /// Synchronisation des récoltes utilisés en intervention
        /// </summary>
        public static readonly string UsedHarvests = "UsedHarvests";

        /// <summary>
        /// Synchronisation des opérations utilisés en intervention
        /// </summary>
        public static readonly string UsedOperations = "UsedOperations";

        /// <summary>
        /// Synchronisation des stocks
        /// </summary>
        public static readonly string SupplyStocks = "SupplyStocks";

        /// <summary>
        /// Synchronisation des conseils de fertilisations
        /// </summary>
        public static readonly string FertiAdvices = "FertiAdvices";

        /// <summary>
        /// Synchronisation des factures de mouvements
        /// </summary>
        public static readonly string MovementInvoices = "MovementInvoices";

        /// <summary>
        /// Synchronisation des variétés
        /// </summary>
        public static readonly string Varieties = "Varieties";

        /// <summary>
        /// Synchronisation des coûts d'opérations
        /// </summary>
        public static readonly string OperationPrices = "OperationPrices";

        /// <summary>
        /// Synchronisation des plants de vigne utilisée sur une parcelle
        /// </summary>
        public static readonly string PlantedGrapes = "PlantedGrapes";

        /// <summary>
        /// Synchronisation des types de sol
        /// </summary>
        public static readonly string SoilKinds = "SoilKinds";

        /// <summary>
        /// Synchronisation des régions avec les imports
        /// </summary>
        public static readonly string SoilKindRegions = "SoilKindRegions";

        /// <summary>
        /// Synchronisation des plots de l'access OAD
        /// </summary>
        public static readonly string PlotOADPhytoKinds = "PlotOADPhytoKinds";

        /// <summary>
        /// Synchro des numéros de lot
        /// </summary>
        public static readonly string SupplyBatchNumbers = "SupplyBatchNumbers";

        /// <summary>
        /// Synchro des pratiques agricole
        /// </summary>
        public static readonly string FarmingPractices = "FarmingPractices";

        /// <summary>
        /// Synchronisation des techniciens
        /// </summary>
        public static readonly string MileosTechnicians = "MileosTechnicians";
    }
}
