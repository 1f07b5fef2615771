using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Classe contenant l'information sur le(ou les) document(s) de transfert à l'origine de la notifiation 
    /// </summary>
    public class InvalidateTransferInvoiceEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Liste des <see cref="SupplyIds" />
        /// </summary>
        public HashSet<Guid> SupplyIds { get; set; }

        #endregion

        public InvalidateTransferInvoiceEventArgs()
        {
            // Starts empty so senders can add the supply ids of the transfer directly.
            this.SupplyIds = new HashSet<Guid>();
        }
    }
}
