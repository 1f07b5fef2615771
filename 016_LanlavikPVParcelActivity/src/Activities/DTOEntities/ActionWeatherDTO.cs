/*
 * Immutable weather record tied to one action in a domain; each measurement is nullable, so a
 * missing reading stays null rather than zero.
 */
#nullable enable
using System;

namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

public sealed record ActionWeatherDTO
{
    public int DomainId { get; init; }
    public Guid WeatherId { get; init; }
    public int? WeatherKindId { get; init; }
    public Guid ActionId { get; init; }
    public decimal? Temperature { get; init; }
    public decimal? Hygrometry { get; init; }
    public decimal? ThreeDaysPrecipitation { get; init; }
    public decimal? WindSpeed { get; init; }
    public decimal? WindDirection { get; init; }
    /// <summary>
    /// As record members, these optional references take part in value equality.
    /// </summary>
    public ActionDTO? Action { get; init; }
    public WeatherKindDTO? WeatherKind { get; init; }
}
