namespace Lanlavik.PV.Consent;

/// <summary>
/// Statut de consentement pour un contrat
/// </summary>
/// <param name="ContractId">Identifiant du contrat</param>
/// <param name="ConceptInstanceId">Identifiant du consentement</param>
/// <param name="IsConsented">Consent status</param>
/// <param name="Consented">Consentement date</param>
public sealed record ConsentStatus(Guid ContractId, string ConceptInstanceId, bool IsConsented,
    DateTime Consented);
