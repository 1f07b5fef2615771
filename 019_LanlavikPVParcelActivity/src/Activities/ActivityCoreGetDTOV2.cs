namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// An activity's core (v2): operation, dates, status, weather and worked fields.
/// </summary>
public record ActivityCoreGetDTOV2
{
    public Guid Id { get; init; }
    public Guid? OperationId { get; init; }
    public int? OperationKindId { get; init; }
    public string? OperationKindName { get; init; }
    public string? OperationReferenceName { get; init; }
    public Guid? MotivationId { get; init; }
    public string? MotivationComment { get; init; }
    public DateTime? StartingDate { get; init; }
    public DateTime? EndingDate { get; init; }
    public int? Duration { get; init; }
    public int Status { get; init; }
    public string? Comment { get; init; }
    public decimal? DrenchVolume { get; init; }
    public decimal? Temperature { get; init; }
    public decimal? Hygrometry { get; init; }
    public decimal? ThreeDaysPrecipitation { get; init; }
    public decimal? WindSpeed { get; init; }
    public int? WindDirection { get; init; }
    public int? Weather { get; init; }
    public string? WeatherName { get; init; }
    public int? SourceCode { get; init; }
    public Guid? IncorporationModeId { get; init; }
    public Guid? IncorporationDelayId { get; init; }
    public IEnumerable<WorkedFieldGetDTOV2> Fields { get; init; } = [];
}
