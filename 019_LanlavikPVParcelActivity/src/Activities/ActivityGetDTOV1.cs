namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// An activity as the v1 routes show it.
/// </summary>
public class ActivityGetDTOV1
{
    public Guid Id { get; set; }
    public Guid? OperationId { get; set; }
    public int? OperationKindId { get; set; }
    public string? OperationKindName { get; set; }
    public string? OperationReferenceName { get; set; }
    public Guid? MotivationId { get; set; }
    public string? MotivationComment { get; set; }
    public DateTime? StartingDate { get; set; }
    public DateTime? EndingDate { get; set; }
    public int? Duration { get; set; }
    public int Status { get; set; }
    public string? Comment { get; set; }
    public decimal? DrenchVolume { get; set; }
    public int? SourceCode { get; set; }
    public decimal? Hygrometry { get; set; }
    public decimal? Temperature { get; set; }
    public decimal? ThreeDaysPrecipitation { get; set; }
    public decimal? WindSpeed { get; set; }
    public int? WindDirection { get; set; }
    public int? Weather { get; set; }
    public string? WeatherName { get; set; }
    public List<WorkedFieldGetDTOV1> Fields { get; set; } = [];
    public List<OtherSupplyActivityGetDTOV1> OtherSupplies { get; set; } = [];
    public List<PppActivityGetDTOV1> Ppps { get; set; } = [];
    public List<FertiActivityGetDTOV1> Fertilizers { get; set; } = [];
    public List<SeedPlantActivityGetDTOV1> SeedPlants { get; set; } = [];
}
