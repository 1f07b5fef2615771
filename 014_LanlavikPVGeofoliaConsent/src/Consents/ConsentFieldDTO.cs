/*
 * Record pairing a field id with its farm id; its start and expiry dates may be null.
 */
namespace Lanlavik.PV.GeofoliaConsent.Consents;

public record ConsentFieldDTO {
    public required Guid FieldId { get; init; }
    public required Guid FarmId { get; init; }
    public DateTime? StartingDate { get; init; }
    public DateTime? ExpiryDate { get; init; }
}
