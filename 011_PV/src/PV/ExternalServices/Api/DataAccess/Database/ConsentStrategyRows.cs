using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.Shared.Enums;

namespace PV.ExternalServices.Api.DataAccess.Database;

/// <summary>
/// The consent-strategy rows the strategies rest on (all reads): for each concept a job sends to
/// the consent tool, the consents whose instances fill the filter lists its rule reads.
/// </summary>
internal static class ConsentStrategyRows
{
    // Domain list, from domain consents: the domain rule of the referentials, crops, farms, deleted ids...
    private static readonly (FilteringConcept, ConsentConcept)[] Domain = [(FilteringConcept.Domain, ConsentConcept.Domain)];
    // Field list, from field consents.
    private static readonly (FilteringConcept, ConsentConcept)[] Fields = [(FilteringConcept.Parcel, ConsentConcept.Field)];
    // Farm list, from farm consents.
    private static readonly (FilteringConcept, ConsentConcept)[] Farms = [(FilteringConcept.Farm, ConsentConcept.Farm)];
    // Farm group list, from the groups of the consented farms.
    private static readonly (FilteringConcept, ConsentConcept)[] FarmGroups = [(FilteringConcept.FarmGroup, ConsentConcept.Farm)];
    // Company list, from the companies of the consented farms and domains.
    private static readonly (FilteringConcept, ConsentConcept)[] Companies =
        [(FilteringConcept.Company, ConsentConcept.Farm), (FilteringConcept.Company, ConsentConcept.Domain)];

    private static readonly (Concept Concept, (FilteringConcept, ConsentConcept)[][] Lists)[] Concepts =
    [
        (Concept.Unit, [Domain]),
        (Concept.Operation, [Domain]),
        (Concept.Motivation, [Domain]),
        (Concept.MerchantWebsitesApiAssistant, [Domain]),
        (Concept.VariableCatalog, [Domain]),
        (Concept.IncorporationDelays, [Domain]),
        (Concept.Variety, [Domain]),
        (Concept.HarvestProducts, [Domain]),
        (Concept.Crops, [Domain]),
        (Concept.Plot, [Domain]),
        (Concept.Phytos, [Domain]),
        (Concept.PRO_SITE_SUP, [Domain]),
        (Concept.DeletedActivity, [Domain]),
        (Concept.FARMS, [Domain, Farms]),
        (Concept.Exploitation, [Domain, Farms]),
        (Concept.Specification, [Domain, Companies]),
        (Concept.Fertilizers, [Domain, FarmGroups]),
        (Concept.SeedPlants, [Domain, FarmGroups]),
        (Concept.Autres_fourrages, [Domain, FarmGroups]),
        (Concept.OtherSupplies, [Domain, FarmGroups]),
        (Concept.Parcels, [Domain, Fields]),
        (Concept.FieldManagement, [Domain, Fields]),
        (Concept.Production, [Domain, Fields]),
        (Concept.FieldCulturalSpecifications, [Fields]),
        (Concept.Activity, [Fields, Farms]),
        (Concept.Activities, [Fields, Farms]),
        (Concept.FarmLabor, [FarmGroups]),
        (Concept.Animal, [Companies, FarmGroups]),
        (Concept.Equipment, [Companies, FarmGroups]),
        (Concept.Tiers, [Companies, FarmGroups]),
        (Concept.ExternalThird, [Companies, FarmGroups]),
    ];

    public static IReadOnlyList<ConsentStrategyEntity> All { get; } =
    [
        .. from c in Concepts
           from list in c.Lists
           from pair in list
           select new ConsentStrategyEntity
           {
               APIActionId = (short)ActionStrategy.Read,
               APIsedConceptId = (short)c.Concept,
               FilteringConceptId = (short)pair.Item1,
               ConsentConceptId = (short)pair.Item2,
           }
    ];
}
