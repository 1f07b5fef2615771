using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Classe contenant l'information sur le(ou les) document(s) de maintenance à l'origine de la notifiation 
    /// </summary>
    public class InvalidateMaintenanceStockEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// cet <see cref="MaintenanceIds" />
        /// </summary>
        public HashSet<Guid> MaintenanceIds { get; set; }

        /// <summary>
        /// Liste des <see cref="SupplyIds" />
        /// </summary>
        public HashSet<Guid> SupplyIds { get; set; }

        #endregion

        public InvalidateMaintenanceStockEventArgs()
        {
            // Both sets start empty, so senders can add ids directly and subscribers need no null
            // check.
            this.SupplyIds = new HashSet<Guid>();
            this.MaintenanceIds = new HashSet<Guid>();
        }
    }
}
