namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A field worked by an activity (v1).
/// </summary>
public class WorkedFieldGetDTOV1
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public decimal? WorkedSurface { get; set; }
    public string? GrowthStageName { get; set; }
}
