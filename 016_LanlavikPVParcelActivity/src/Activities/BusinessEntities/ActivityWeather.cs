/*
 * Weather readings attached to an activity; every reading is nullable, so unrecorded measurements
 * stay null rather than zero.
 */
namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

public class ActivityWeather
{
    public Guid Id { get; set; }
    public decimal? Temperature { get; set; }
    public decimal? Hygrometry { get; set; }
    public decimal? ThreeDaysPrecipitation { get; set; }
    public string? WeatherName { get; set; }
    public decimal? WindSpeed { get; set; }
    public decimal? WindDirection { get; set; }
    public int? Weather { get; set; }
}
