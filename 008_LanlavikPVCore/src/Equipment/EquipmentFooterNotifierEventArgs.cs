using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using System;

namespace Lanlavik.PV.Core.Equipment
{

    /// <summary>
    /// Classe contenant les informations transmises au pied de page équipement.
    /// </summary>
    public sealed class EquipmentFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        /// <summary>
        /// CancelAdd and LockFarmGroup are set by listeners of the footer notification, so the
        /// sender can read them back after it is raised.
        /// </summary>
        private bool _cancelAdd;
        private bool _lockFarmGroup;

        /// <summary>
        /// Filtres
        /// </summary>
        public DefaultFilterSettings DefaultFilter {get;set;}
        /// <summary>
        /// Identifiant du groupe d'exploitation pour le filtre
        /// </summary>
        public Guid CurrentFarmGroupId { get; set; }

        /// <summary>
        /// Indique si l'ajout est annulé.
        /// </summary>
        public bool CancelAdd {get => _cancelAdd; set => _cancelAdd = value;}
        /// <summary>
        /// Vérouiller le changement de groupe d'exploitations pour le filtre
        /// </summary>
        public bool LockFarmGroup {get => _lockFarmGroup; set => _lockFarmGroup = value;}
    }
}
