/*
 * Provides synthesis display data for an other-supply view and loads missing toxicity and
 * risk-and-safety details when they are needed. Each read of the private OtherSupplyView property
 * casts the base SupplyView. It then asks the view's module to load only the info levels whose
 * descriptions are still null, so callers such as the visibility property see completed data.
 */
using System.Windows;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.OtherSupply.InputOtherSupply;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    /// <summary>
    /// Représente une synthèse de fournitures diverses
    /// </summary>
    public class OtherSupplySynthesis : SupplySynthesis<Common.Supply.OtherSupply.OtherSupply>
    {
        /// <summary>
        /// Requis pour certains statuts
        /// </summary>
        private OtherSupplyView OtherSupplyView
        {
            get
            {
                var otherSupplyView = (OtherSupplyView)SupplyView;
                CompleteOtherSupply(otherSupplyView);
                return otherSupplyView;
            }
        }

        /// <summary>
        /// cstr
        /// </summary>
        /// <param name="otherSupplyView"></param>
        public OtherSupplySynthesis(OtherSupplyView otherSupplyView) : base(otherSupplyView)
        {
        }

        /// <summary>
        /// Visibilité de la partie "Risques et sécurité, Toxicité"
        /// </summary>
        public Visibility RiskAndSafetyAndToxicityVisibility
        {
            get
            {
                // The section shows only when the override right is not UNKNOWN. Reading
                // OtherSupplyView here may first trigger a module load.
                if (OtherSupplyView.RiskAndToxicityOverrideRightType != RightType.UNKNOWN)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Complétion du PSE pour la synthèse
        /// </summary>
        /// <param name="otherSupplyView"></param>
        private static void CompleteOtherSupply(OtherSupplyView otherSupplyView)
        {
            // The flags are OR-ed together. With both descriptions null, requestedLevels becomes
            // Toxicity | RiskAndSafety and a single LoadData call fetches both. With both present,
            // no load happens, so repeated reads cost nothing extra.
            var requestedLevels = OtherSupplyInfoLevels.None;

            if (otherSupplyView.ToxicityDescription == null)
            {
                requestedLevels |= OtherSupplyInfoLevels.Toxicity;
            }

            if(otherSupplyView.RiskAndSafetyPhrasesDescription == null)
            {
                requestedLevels |= OtherSupplyInfoLevels.RiskAndSafety;
            }

            if (requestedLevels != OtherSupplyInfoLevels.None)
            {
                (otherSupplyView.Module as InputOtherSupplyModule).LoadData(requestedLevels);
            }
        }
    }
}
