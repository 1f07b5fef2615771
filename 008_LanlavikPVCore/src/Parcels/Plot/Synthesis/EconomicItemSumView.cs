namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Represents a view of an EconomicItemSum entity: the sum of one economic item kind over the crops, a slice of the
    /// cost chart.
    /// </summary>
    public class EconomicItemSumView : EntityViewBase<EconomicItemSum>
    {
        /// <summary>
        /// Gets the SumProperty of the EconomicItemSumView.
        /// </summary>
        public static readonly EntityValueProperty<EconomicItemSum, EconomicItemSumView, decimal> SumProperty = new EntityValueProperty<EconomicItemSum, EconomicItemSumView, decimal>("Sum");

        /// <summary>
        /// Gets the EconomicItemNameProperty of the EconomicItemSumView.
        /// </summary>
        public static readonly EntityValueProperty<EconomicItemSum, EconomicItemSumView, string> EconomicItemNameProperty = new EntityValueProperty<EconomicItemSum, EconomicItemSumView, string>("EconomicItemName");

        /// <summary>
        /// Gets the ColorProperty of the EconomicItemSumView.
        /// </summary>
        public static readonly EntityValueProperty<EconomicItemSum, EconomicItemSumView, string> ColorProperty = new EntityValueProperty<EconomicItemSum, EconomicItemSumView, string>("Color");

        /// <summary>
        /// Gets the sum of the economic item kind.
        /// </summary>
        public decimal Sum
        {
            get { return GetValue(SumProperty); }
            set { SetValue(SumProperty, value); }
        }

        /// <summary>
        /// Gets the name of the economic item kind.
        /// </summary>
        public string EconomicItemName
        {
            get { return GetValue(EconomicItemNameProperty); }
            set { SetValue(EconomicItemNameProperty, value); }
        }

        /// <summary>
        /// Gets the colour of the slice.
        /// </summary>
        public string Color
        {
            get { return GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
