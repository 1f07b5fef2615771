using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// Arguments de notification des filtres des parcelles : ce qui a changé dans les listes que le filtre propose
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

        /// <summary>
        /// Arguments telling that every list of the filter changed (the plots were saved or deleted)
        /// </summary>
        public static PlotBusinessFilterNotifierEventArgs Full()
        {
            return new PlotBusinessFilterNotifierEventArgs
            {
                IsCropsChanged = true,
                IsVarietiesChanged = true,
                IsIsletsChanged = true,
                IsCitiesChanged = true,
                IsOADFertilizingsChanged = true,
                IsSpecificationChanged = true
            };
        }
    }
}
