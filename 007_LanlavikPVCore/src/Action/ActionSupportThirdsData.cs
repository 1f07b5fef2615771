using System;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Fournit les informations d'une intervention d'un tiers sur une action comme du matériel
    /// </summary>
    public class ActionSupportThirdsData
    {
        #region Properties

        /// <summary>
        /// Obtient ou définit l'identifiant du domaine de l'action.
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant de l'action.
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Obtient l'identifiant du support.
        /// </summary>
        public Guid SupportId { get; internal set; }

        /// <summary>
        /// Obtient l'identifiant du prestataire.
        /// </summary>
        public Guid ThirdId { get; internal set; }

        /// <summary>
        /// Obtient la durée d'intervention.
        /// </summary>
        public decimal Duration { get; internal set; }

        /// <summary>
        /// Obtient l'ordre de l'intrant.
        /// </summary>
        public int SupportOrder { get; internal set; }

        /// <summary>
        /// Obtient ou définit la quantité.
        /// </summary>
        public decimal PieceWorkQuantity { get; set; }

        #endregion
    }
}
