using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// classe contenant l'information sur l'action au nécessaire d'invalider le stock 
    /// </summary>
    public class InvalidateActionStockEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// liste des <see cref="SupplyIds" />
        /// </summary>
        public HashSet<Guid> SupplyIds { get; set; }

        /// <summary>
        /// liste des <see cref="HarvestIds" />
        /// </summary>
        public HashSet<Guid> HarvestIds { get; set; }

        /// <summary>
        /// liste des <see cref="ActionIds" />
        /// </summary>
        public HashSet<Guid> ActionIds { get; set; }

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidateActionStockEventArgs" /> class.
        /// </summary>
        public InvalidateActionStockEventArgs()
        {
            // All three sets start empty rather than null, so subscribers can enumerate them
            // without a null check.
            ActionIds = new HashSet<Guid>();
            SupplyIds = new HashSet<Guid>();
            HarvestIds = new HashSet<Guid>();
        }

        #endregion
    }

    /// <summary>
    /// classe contenant l'information sur le liste d'entrées approvisionnement concernées pour le module de stock 
    /// </summary>
    public class InvalidateSupplyEntryStockEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// cet<see cref="SupplyEntryIds" />
        /// </summary>
        public HashSet<Guid> SupplyEntryIds { get; set; }

        /// <summary>
        /// Only SupplyIds is created in the constructor; SupplyEntryIds stays null until a caller
        /// assigns it, so subscribers must check it.
        /// </summary>
        public HashSet<Guid> SupplyIds { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidateSupplyEntryStockEventArgs" /> class.
        /// </summary>
        public InvalidateSupplyEntryStockEventArgs()
        {
            // Gives senders a set to add supply ids to straight away.
            SupplyIds = new HashSet<Guid>();
        }

        #endregion
    }
}
