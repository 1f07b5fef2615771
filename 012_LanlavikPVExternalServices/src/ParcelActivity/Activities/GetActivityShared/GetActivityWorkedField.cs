/*
 * One worked field listed in an activity response's Fields, and its creator must set Id and Name.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;

public sealed record GetActivityWorkedField
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public decimal? WorkedSurface { get; init; }
    public string? GrowthStageName { get; init; }
}
