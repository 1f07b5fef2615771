namespace Lanlavik.PV.Shared.Enums;

/// <summary>
/// The concepts the external-services API exposes and asks consent for. The numbers are stored in
/// the consent strategy table (<c>APIsedConceptId</c>) and sent as <c>conceptId</c> to the Consent
/// service; the first commit holds neither that table's rows nor another definition, so the
/// numbers here are this enum's own and the table must be filled with them.
/// </summary>
public enum Concept
{
    Activities = 1,
    Activity = 2,
    Animal = 3,
    Autres_fourrages = 4,
    Crops = 5,
    DeletedActivity = 6,
    Equipment = 7,
    Exploitation = 8,
    ExternalThird = 9,
    FARMS = 10,
    FarmLabor = 11,
    Fertilizers = 12,
    FieldCulturalSpecifications = 13,
    FieldManagement = 14,
    HarvestProducts = 15,
    IncorporationDelays = 16,
    MerchantWebsitesApiAssistant = 17,
    Motivation = 18,
    Operation = 19,
    OtherSupplies = 20,
    Parcels = 21,
    Phytos = 22,
    Plot = 23,
    PRO_SITE_SUP = 24,
    Production = 25,
    SeedPlants = 26,
    Specification = 27,
    Tiers = 28,
    Unit = 29,
    VariableCatalog = 30,
    Variety = 31
}
