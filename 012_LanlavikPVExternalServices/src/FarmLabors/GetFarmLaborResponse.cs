/*
 * Carries one farm labor record, the result type of the single-record query and the item type of
 * the paged query, including its contact details.
 */
namespace Lanlavik.PV.ExternalServices.FarmLabors;

public sealed record GetFarmLaborResponse
{
    public Guid Id { get; init; }
    public string Name { get; init; }
    public string FirstName { get; init; }
    /// <summary>
    /// Nullable, so a record may carry no start date, and likewise no exit date below.
    /// </summary>
    public DateTime? StartDate { get; init; }
    public DateTime? ExitDate { get; init; }
    public int KindId { get; init; }
    public Guid FarmGroupId { get; init; }
    public string Comment { get; init; }
    public bool IsVisible { get; init; }
    public bool IsUser { get; init; }
    public GetFarmLaborCommonContactDetailsResponse ContactDetail { get; init; }
}
