/*
 * Decides, for a fertilizer summary, whether the risk and safety phrases and toxicity part is
 * shown, based on the supply kind of the fertilizer view given to the base synthesis.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using System.Windows;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    public class FertilizerSynthesis : SupplySynthesis<Common.Supply.Fertilizer.Fertilizer>
    {
        public FertilizerView FertilizerView {
            // The cast works because the constructor gives the base a FertilizerView, so
            // SupplyView is a FertilizerView.
            get { return (FertilizerView) SupplyView; }
        }

        public FertilizerSynthesis(FertilizerView fertilizerView) : base(fertilizerView)
        {
        }

        public Visibility RiskAndSafetyPhrasesAndToxicitySynthesisVisibility {
            get
            {
                // The numeric kind id is turned into text and then into a SupplyKinds value.
                // Amendments, organic amendments and other fertilizers hide the part, and every
                // other kind shows it.
                switch (EnumHelperPV.EnumValueOf<SupplyKinds>(FertilizerView.SupplyDescription.SupplyKindId.ToString()))
                {
                    case SupplyKinds.Amendment:
                    case SupplyKinds.OrganicAmendment:
                    case SupplyKinds.OtherFertilizer:
                        return Visibility.Collapsed;
                    default:
                        return Visibility.Visible;
                }
            }
        }
    }
}
