/*
 * Weather kind transfer record; ResourceId and Code must be set at creation, and ActionWeathers
 * defaults to an empty collection rather than null.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

public sealed record WeatherKindDTO
{
    public int DomainId { get; init; }

    public int Id { get; init; }
    public required string ResourceId { get; init; }
    public required string Code { get; init; }

    public IReadOnlyCollection<ActionWeatherDTO> ActionWeathers { get; init; } = [];
}
