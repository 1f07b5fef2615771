using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Arguments de notification des filtres de fertilisation
    /// </summary>
    public class FertiPlotBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
    {
        /// <summary>
        /// Get or Set whether the crops changed
        /// </summary>
        public bool IsCropsChanged { get; set; }

        /// <summary>
        /// Get or Set whether the varieties changed
        /// </summary>
        public bool IsVarietiesChanged { get; set; }

        /// <summary>
        /// Get or Set whether the cities changed
        /// </summary>
        public bool IsCitiesChanged { get; set; }

        /// <summary>
        /// Get or Set whether the OAD fertilizings changed
        /// </summary>
        public bool IsOADFertilizingsChanged { get; set; }

        /// <summary>
        /// Get or Set the ids of the ferti plots concerned
        /// </summary>
        public List<Guid> Ids { get; set; }
    }
}
