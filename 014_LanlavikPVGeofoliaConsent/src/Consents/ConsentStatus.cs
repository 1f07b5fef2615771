/*
 * Sealed positional record saying whether a contract's concept instance is consented, and at what
 * time.
 */
namespace Lanlavik.PV.GeofoliaConsent.Consents;

public sealed record ConsentStatus(Guid ContractId, string ConceptInstanceId, bool IsConsented, DateTime Consented);
