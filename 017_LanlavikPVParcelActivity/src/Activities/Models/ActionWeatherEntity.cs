using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action weather entity
    /// </summary>
    internal class ActionWeatherEntity : IEntity
    {
        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Weather pk
        /// </summary>
        public Guid WeatherId { get; set; }

        /// <summary>
        /// Weather kind pk
        /// </summary>
        public int? WeatherKindId { get; set; }

        /// <summary>
        /// Action pk
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Temperature
        /// </summary>
        public decimal? Temperature { get; set; }

        /// <summary>
        /// Hygrometry
        /// </summary>
        public decimal? Hygrometry { get; set; }

        /// <summary>
        /// Three days precipitation
        /// </summary>
        public decimal? ThreeDaysPrecipitation { get; set; }

        /// <summary>
        /// Wind speed
        /// </summary>
        public decimal? WindSpeed { get; set; }

        /// <summary>
        /// Wind direction
        /// </summary>
        public decimal? WindDirection { get; set; }

        /// <summary>
        /// Action entity
        /// </summary>
        public virtual ActionEntity? Action { get; set; }

        /// <summary>
        /// WeatherKind entity
        /// </summary>
        public virtual WeatherKindEntity? WeatherKind { get; set; }
    }
}
