using System.Windows;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.OtherSupply.InputOtherSupply;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.PV.Core.Supply.Seed.InputSeed;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.SynthesisControl
{
    /// <summary>
    /// Shows the synthesis of a supply (the synthesis tab of the supply detail controls, the supply tooltips): its content
    /// is the synthesis of the supply view it is given as data context (seed, fertilizer, phyto or other supply).
    /// </summary>
    public class SynthesisControl : UIControl
    {
        /// <summary>
        /// The synthesis follows the data context.
        /// </summary>
        public SynthesisControl()
        {
            DataContextChanged += SynthesisControl_DataContextChanged;
        }

        private void SynthesisControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Content = CreateSynthesis(e.NewValue);
        }

        /// <summary>
        /// The synthesis of the supply view given; none for anything else.
        /// </summary>
        private static object CreateSynthesis(object supplyView)
        {
            switch (supplyView)
            {
                case SeedView seedView:
                    return new SeedSynthesis(seedView);
                case FertilizerView fertilizerView:
                    return new FertilizerSynthesis(fertilizerView);
                case PhytoView phytoView:
                    return new PhytoSynthesis(phytoView);
                case OtherSupplyView otherSupplyView:
                    return new OtherSupplySynthesis(otherSupplyView);
                default:
                    return null;
            }
        }
    }
}
