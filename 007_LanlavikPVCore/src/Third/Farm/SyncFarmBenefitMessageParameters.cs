using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Permet de gérer les niveaux par rapport au droits courant.
    /// </summary>
    public class SyncFarmBenefitMessageParameters : SyncMessageParameters
    {
        /// <summary>
        /// Récupère une valeur indiquant si le niveau harvest est visible.
        /// </summary>
        public bool IsHarvestYearShowing { get; set; }

        /// <summary>
        /// Récupère une valeur indiquant si le niveau StartCompanyLabor est visible.
        /// </summary>
        public bool IsStartCompanyLaborShowing { get; set; }

        /// <summary>
        /// Récupère une valeur indiquant si le niveau EndCompanyLabor est visible.
        /// </summary>
        public bool IsEndCompanyLaborShowing { get; set; }

    }
}
