/*
 * Immutable record linking a third party to one field, with an optional duration.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

public sealed record ActivityAgriculturalContractor
{
    public required Guid ThirdPartyId { get; init; }
    public required Guid FieldId { get; init; }
    public decimal? Duration { get; init; } 
}
