using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Action.Invalidater
{
    /// <summary>
    /// Ids and date passed to the price and stock invalidaters for one action at a time.
    /// </summary>
    internal class ActionInvalidationInformations
    {
        /// <summary>
        /// Sets start empty, never null, so callers can call UnionWith without a check.
        /// </summary>
        public ActionInvalidationInformations()
        {
            this.PlotIdsToInvalidate = new HashSet<System.Guid>();
            this.FarmIdsToInvalidate = new HashSet<System.Guid>();
            this.SupplyIdsToInvalidate = new HashSet<System.Guid>();
        }

        /// <summary>
        /// Obtient ou définit les IDs des fournitures à invalider suite aux modifications
        /// </summary>
        public HashSet<System.Guid> SupplyIdsToInvalidate { get; set; }

        /// <summary>
        /// Obtient ou définit les IDs des parcelles à invalider suite aux modifications
        /// </summary>
        public HashSet<System.Guid> PlotIdsToInvalidate { get; set; }

        /// <summary>
        /// Obtient ou définit l'ID de l'état à invalider suite aux modifications
        /// </summary>
        public System.Guid HarvestYearId { get; set; }

        /// <summary>
        /// Obtient ou définit les IDs des Fermes à invalider suite aux modifications
        /// </summary>
        public HashSet<System.Guid> FarmIdsToInvalidate { get; set; }

        /// <summary>
        /// Obtient ou définit la date de chargement 
        /// </summary>
        public DateTime? MovementDate { get; set; }
    }
}
