/*
 * Request record whose init-only properties are set during object initialization.
 */
namespace Lanlavik.PV.ParcelActivity.Fields.Requests;

public record GetCropsFiltersRequest
{
    public GetCropsFiltersRequest()
    {
    }

    public Guid HarvestYearId { get; init; }
    /// <summary>
    /// Has no initializer, so it stays null unless a caller sets it.
    /// </summary>
    public HashSet<Guid> FarmIds { get; init; }
}
