using System.Text;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Common.List.Crop;
using System.Windows.Media;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
  /// <summary>
  ///	Represents an OFAGGroupingHistogramItem to manage in Views : Surfaces and ration of a crop.
  /// </summary>  
  public class OFAGGroupingHistogramItemView : EntityViewBase<OFAGGroupingHistogramItem>
  {
  	/// <summary>
		/// Defines <see cref="EntityInstanceProperty{TEntity, TView}"/> definition of the OFAGGroupingHistogramItem property.
		/// </summary>
		public static readonly EntityInstanceProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView> OFAGGroupingHistogramItemViewInstance = new EntityInstanceProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView>();

		#region OFAGGrouping property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the OFAGGrouping property.
		/// </summary>
		public static readonly EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, OFAGGroupings> OFAGGroupingProperty = new EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, OFAGGroupings>("OFAGGrouping");

		/// <summary>
		/// Gets or sets the OFAGGrouping.
		/// </summary>
		public OFAGGroupings OFAGGrouping
		{
			// The string passed to OFAGGroupingProperty must match the entity member's name,
			// because GetValue and SetValue resolve the value through that descriptor.
			get { return GetValue<OFAGGroupings>(OFAGGroupingProperty); }
			set { SetValue<OFAGGroupings>(OFAGGroupingProperty, value); }
		}

		#endregion OFAGGrouping property

		#region Surface property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the Surface property.
		/// </summary>
		public static readonly EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, decimal?> SurfaceProperty = new EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, decimal?>("Surface");

		/// <summary>
		/// Gets or sets the Surface.
		/// </summary>
		public decimal? Surface
		{
			// Surface is nullable, so a grouping with no computed surface yields null here rather
			// than zero.
			get { return GetValue<decimal?>(SurfaceProperty); }
			set { SetValue<decimal?>(SurfaceProperty, value); }
		}

		#endregion Surface property

		#region Ratio property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the Ratio property.
		/// </summary>
		public static readonly EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, decimal?> RatioProperty = new EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, decimal?>("Ratio");

		/// <summary>
		/// Gets or sets the Ratio.
		/// </summary>
		public decimal? Ratio
		{
			// Ratio is nullable. A null Ratio makes the comparison in Color false, so the item is
			// shown red.
			get { return GetValue<decimal?>(RatioProperty); }
			set { SetValue<decimal?>(RatioProperty, value); }
		}

		#endregion Ratio property

		#region Threshold property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the Threshold property.
		/// </summary>
		public static readonly EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, int?> ThresholdProperty = new EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, int?>("Threshold");

		/// <summary>
		/// Gets or sets the Threshold.
		/// </summary>
		public int? Threshold
		{
			// Threshold is an int and Ratio is a decimal. In Color, Threshold is widened to
			// decimal before the comparison, so a ratio of 4.9 against a threshold of 5 shows
			// green.
			get { return GetValue<int?>(ThresholdProperty); }
			set { SetValue<int?>(ThresholdProperty, value); }
		}

    #endregion Threshold property

    #region UseCategory property

    /// <summary>
    /// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the UseCategory property.
    /// </summary>
    public static readonly EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, int?> UseCategoryProperty = new EntityValueProperty<OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView, int?>("UseCategory");

    /// <summary>
    /// Gets or sets the UseCategory.
    /// </summary>
    public int? UseCategory
    {
      // Nothing in this class reads UseCategory. It is exposed only for bindings.
      get { return GetValue<int?>(UseCategoryProperty); }
      set { SetValue<int?>(UseCategoryProperty, value); }
    }

    #endregion UseCategory property

    /// <summary>
    /// Gets the end user color currently associated to the histogram item.
    /// </summary>    
    public Brush Color
    {
      get
      {
        // Green needs all three conditions to hold: a threshold is set, it is positive, and Ratio
        // is strictly below it. A null or zero threshold, a null ratio, or a ratio equal to the
        // threshold all give red. For example, Ratio 5 with Threshold 5 is red.
        if (this.Threshold != null && this.Threshold > 0 && this.Ratio < this.Threshold)
          return new SolidColorBrush(Colors.DarkGreen);
        // A new brush is created on every read. Bindings that re-read Color therefore get a
        // different instance each time, not a shared one.
        return new SolidColorBrush(Colors.DarkRed); 
      }
    }

    /// <summary>
    /// Gets the end user name currently associated to the grouping.
    /// </summary>
    public string Name
    {
      // The name is looked up in the current application resources on every read, so it follows
      // the active language. OFAGGrouping must map to a resource key through ResourceValueOf.
      get { return ApplicationResources.Instance.GetString(OFAGGrouping.ResourceValueOf()); }
    }
	}
}
