/*
 * Holds the four id sets ComputeAsync returns; each starts empty unless set at initialization.
 */
namespace Lanlavik.PV.GeofoliaConsent;

public sealed class ConsentResolutionResult
{
    public HashSet<Guid> GrantedFarmIds { get; init; } = [];
    public HashSet<Guid> RevokedFarmIds { get; init; } = [];
    public HashSet<Guid> GrantedFieldIds { get; init; } = [];
    public HashSet<Guid> RevokedFieldIds { get; init; } = [];
}
