namespace Lanlavik.PV.Consent;

/// <summary>
/// Check result for one concept instance.
/// Contract-independent: same answer applies regardless of contract.
/// </summary>
public record ConsentCheckResult(string ConceptInstanceId, bool IsConsented);
