using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Evénement d'arguments de la notification de pied de <see cref="AvailableHarvestYearFooter"/>
    /// </summary>
    public class AvailableHarvestYearFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        /// <summary>
        /// Récupère la nouvel campagne créée dans le module
        /// </summary>
        public Lanlavik.PV.Common.List.HarvestYear.HarvestYear CreatedHarvestYear
        {
            // Filled once a harvest year has been created in the module. It stays null otherwise.
            get;
            set;
        }
    }
}
