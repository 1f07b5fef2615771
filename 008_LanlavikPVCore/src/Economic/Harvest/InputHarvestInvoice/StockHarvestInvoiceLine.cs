using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Contracts;

namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
    /// <summary>
    /// Classe pour regrouper les mouvements de stock lors de l'enregistrement de la facture de récolte
    /// </summary>
    public class StockHarvestInvoiceLine
    {
        /// <summary>
        /// identifiant récolte de la ligne
        /// </summary>
        public Guid HarvestId { get; set; }

        /// <summary>
        /// liste des mouvements de stock
        /// </summary>
        public List<MovementStock> Movements { get; set; }
    }
}
