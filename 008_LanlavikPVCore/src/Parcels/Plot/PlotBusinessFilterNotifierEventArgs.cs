using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Arguments of the notification of the plot filters: which of the lists the filters offer changed.
    /// </summary>
    public class PlotBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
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
        /// Get or Set whether the islets changed
        /// </summary>
        public bool IsIsletsChanged { get; set; }

        /// <summary>
        /// Get or Set whether the cities changed
        /// </summary>
        public bool IsCitiesChanged { get; set; }

        /// <summary>
        /// Get or Set whether the OAD fertilizings changed
        /// </summary>
        public bool IsOADFertilizingsChanged { get; set; }

        /// <summary>
        /// Get or Set whether the specifications changed
        /// </summary>
        public bool IsSpecificationChanged { get; set; }
    }
}
