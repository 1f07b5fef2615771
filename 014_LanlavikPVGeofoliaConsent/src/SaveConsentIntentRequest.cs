namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// The consents to save for one contract and harvest year: the farm tree and the field tree.
/// </summary>
public sealed record SaveConsentIntentRequest(RootNode FarmTree, RootNode FieldTree, Guid ContractId, Guid HarvestYearId);
