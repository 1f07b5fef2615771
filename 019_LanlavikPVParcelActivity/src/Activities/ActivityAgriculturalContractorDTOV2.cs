namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// An agricultural contractor working on a field of an activity (v2).
/// </summary>
public sealed record ActivityAgriculturalContractorDTOV2
{
    public Guid ThirdPartyId { get; init; }
    public Guid FieldId { get; init; }
    public decimal? Duration { get; init; }
}
