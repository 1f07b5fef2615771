namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Represents a view of a CropTFIBase entity: the crops' TFIs of the current and previous harvest years, read by the
    /// synthesis' TFI chart.
    /// </summary>
    public class CropTFIBaseView : EntityViewBase<CropTFIBase>
    {
        /// <summary>
        /// Gets the CurrentProperty of the CropTFIBaseView.
        /// </summary>
        public static readonly EntityValueProperty<CropTFIBase, CropTFIBaseView, CropTFICollection> CurrentProperty = new EntityValueProperty<CropTFIBase, CropTFIBaseView, CropTFICollection>("Current");

        /// <summary>
        /// Gets the PreviousProperty of the CropTFIBaseView.
        /// </summary>
        public static readonly EntityValueProperty<CropTFIBase, CropTFIBaseView, CropTFICollection> PreviousProperty = new EntityValueProperty<CropTFIBase, CropTFIBaseView, CropTFICollection>("Previous");

        /// <summary>
        /// Gets the TFIs of the crops for the current harvest year.
        /// </summary>
        public CropTFICollection Current
        {
            get { return GetValue(CurrentProperty); }
            set { SetValue(CurrentProperty, value); }
        }

        /// <summary>
        /// Gets the TFIs of the crops for the previous harvest year (unset when there is none).
        /// </summary>
        public CropTFICollection Previous
        {
            get { return GetValue(PreviousProperty); }
            set { SetValue(PreviousProperty, value); }
        }
    }
}
