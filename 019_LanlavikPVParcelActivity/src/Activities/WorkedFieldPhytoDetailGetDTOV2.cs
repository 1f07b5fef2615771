namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// A plant protection product on one worked field, with its TFI (v2).
/// </summary>
public sealed record WorkedFieldPhytoDetailGetDTOV2 : WorkedFieldDetailGetDTOV2
{
    public decimal? IftValue { get; init; }
    public int? IftStatusId { get; init; }
    public string? IftSegment { get; init; }
}
