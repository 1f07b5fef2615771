namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A field worked by an activity (v2).
/// </summary>
public sealed record WorkedFieldGetDTOV2
{
    public Guid Id { get; init; }
    public string? Name { get; init; }
    public decimal? WorkedSurface { get; init; }
    public string? GrowthStageName { get; init; }
}
