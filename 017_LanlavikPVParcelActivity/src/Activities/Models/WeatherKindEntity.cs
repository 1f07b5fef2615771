using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Weather kind entity
    /// </summary>
    internal class WeatherKindEntity : IEntity
    {
        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Primary key
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Resource pk
        /// </summary>
        public string? ResourceId { get; set; }

        /// <summary>
        /// Code
        /// </summary>
        public string? Code { get; set; }

        /// <summary>
        /// List of ActionWeather
        /// </summary>
        public virtual ICollection<ActionWeatherEntity> ActionWeathers { get; set; } = [];
    }
}
