using System;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Contient les informations d'une météo
    /// </summary>
    public class ActionWeathersData
    {
        #region Properties

        /// <summary>
        /// Obtient ou définit l'identifiant de la météo
        /// </summary>
        public Guid WeatherId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du domaine de l'action
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant de l'action
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Obtient ou définit l'hygrométrie
        /// </summary>
        public decimal? Hygrometry { get; set; }

        /// <summary>
        /// Obtient ou définit la temperature
        /// </summary>
        public decimal? Temperature { get; set; }

        /// <summary>
        /// Obtient ou définit la précipitation à 3 jours
        /// </summary>
        public decimal? ThreeDaysPrecipitation { get; set; }

        /// <summary>
        /// Obtient ou définit la nature
        /// </summary>
        public int? WeatherKindId { get; set; }

        /// <summary>
        /// Obtient ou définit la direction du vent
        /// </summary>
        public decimal? WindDirection { get; set; }

        /// <summary>
        /// Obtient ou définit la vitesse du vent
        /// </summary>
        public decimal? WindSpeed { get; set; }

        #endregion
    }
}
