using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Weather recorded for an action (PV.ActionWeather); a new action starts with an empty record of its own id.</summary>
    public class ActionWeather
    {
        public Guid Id { get; set; }

        public decimal? Hygrometry { get; set; }

        public decimal? Temperature { get; set; }

        public decimal? ThreeDaysPrecipitation { get; set; }

        public int? WeatherKindId { get; set; }

        public decimal? WindDirection { get; set; }

        /// <summary>Wind speed, in the unit the loader converted it to (the reference unit when no conversion is given).</summary>
        public decimal? WindSpeed { get; set; }
    }
}
