using System;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Fournit les informations d'un fournitures pour une action
    /// </summary>
    public class ActionSupportSuppliesData
    {
        #region Properties

        /// <summary>
        /// Obtient ou définit l'identifiant de l'action.
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du domaine de l'action.
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Obtient ou définit la quantité.
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Obtient ou définit un objet regroupant les informations des différents types de fournitures.
        /// </summary>
        public ActionSupportSupply ActionSupportSupply { get; set; }

        /// <summary>
        /// Obtient l'ordre de l'intrant.
        /// </summary>
        public int SupportOrder { get; internal set; }

        /// <summary>
        /// Unit in which the fertiliser contents are expressed. When it is null or empty, Insert
        /// stores the contents without converting them to the reference unit.
        /// </summary>
        public Guid? FertilizerUnitId { get; set; }

        #endregion
    }
}
