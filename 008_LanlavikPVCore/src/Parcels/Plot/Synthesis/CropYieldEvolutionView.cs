namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Represents a view of a CropYieldEvolution entity: one crop's yields over the harvest years, as a series of the
    /// yield chart, named and coloured after the crop's economic row.
    /// </summary>
    public class CropYieldEvolutionView : EntityViewBase<CropYieldEvolution>
    {
        /// <summary>
        /// Gets the CropYieldsProperty of the CropYieldEvolutionView.
        /// </summary>
        public static readonly EntityValueProperty<CropYieldEvolution, CropYieldEvolutionView, CropYieldCollection> CropYieldsProperty = new EntityValueProperty<CropYieldEvolution, CropYieldEvolutionView, CropYieldCollection>("CropYields");

        /// <summary>
        /// Gets the CropNameProperty of the CropYieldEvolutionView.
        /// </summary>
        public static readonly ViewValueProperty<CropYieldEvolution, CropYieldEvolutionView, string> CropNameProperty = new ViewValueProperty<CropYieldEvolution, CropYieldEvolutionView, string>("CropName");

        /// <summary>
        /// Gets the CropColorProperty of the CropYieldEvolutionView.
        /// </summary>
        public static readonly ViewValueProperty<CropYieldEvolution, CropYieldEvolutionView, int> CropColorProperty = new ViewValueProperty<CropYieldEvolution, CropYieldEvolutionView, int>("CropColor");

        /// <summary>
        /// Gets the yields of the crop, one a harvest year, the oldest first.
        /// </summary>
        public CropYieldCollection CropYields
        {
            get { return GetValue(CropYieldsProperty); }
            set { SetValue(CropYieldsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the series (the crop's name).
        /// </summary>
        public string CropName
        {
            get { return GetValue<string>(CropNameProperty); }
            set { SetValue<string>(CropNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the colour of the series (the crop's colour).
        /// </summary>
        public int CropColor
        {
            get { return GetValue<int>(CropColorProperty); }
            set { SetValue<int>(CropColorProperty, value); }
        }
    }
}
