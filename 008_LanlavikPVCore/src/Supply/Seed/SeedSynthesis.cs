
/*
 * Extends the supply synthesis with seed dose figures, read from the seed view that the
 * constructor passes to the base class and that is fetched back through SupplyView with a cast.
 */
using System.Windows;

namespace Lanlavik.PV.Core.Supply.Seed
{
    public class SeedSynthesis : SupplySynthesis<Common.Supply.Seed.Seed>
    {
        private InputSeed.SeedView SeedView
        {
            get
            {
                return (InputSeed.SeedView)this.SupplyView;
            }
        }

        public SeedSynthesis(InputSeed.SeedView seedView) 
            : base(seedView)
        {
        }

        public string DoseSeedNumber
        {
            get
            {
                // Spaces in the format are literal separators, so for example 1234567 is shown as
                // "1 234 567".
                return $"{this.SeedView.DoseSeedNumber.Value:### ### ##0}";
            }
        }

        public Visibility DoseSeedNumberSynthesisVisibility
        {
            get
            {
                // Hidden when the dose is zero or negative, or when the view reports no dose
                // number for the current unit.
                if (this.SeedView.DoseSeedNumber.Value <= 0 || 
                    !this.SeedView.IsDoseNumberVisible(this.SeedView.SupplyDescription.UnitId))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
    }
}
