namespace Lanlavik.PV.ExternalServices.Fertilizing;
/// <summary>
/// Response containing the data for the FertiPlots decision tool.
/// </summary>
public sealed record GetFertiPlotsDecisionToolDataResponse(
    Guid FieldId,
    bool? IsIntercropping,
    decimal? NDoseAdvised,
    int? Frequency);
