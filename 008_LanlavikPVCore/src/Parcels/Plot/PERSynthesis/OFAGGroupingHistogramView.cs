using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
  /// <summary>
  ///	Represents an OFAGGroupingHistogram to manage in Views.
  /// </summary>  
  public class OFAGGroupingHistogramView : EntityViewBase<OFAGGroupingHistogram>
  {
  	/// <summary>
		/// Defines <see cref="EntityInstanceProperty{TEntity, TView}"/> definition of the OFAGGroupingHistogram property.
		/// </summary>
		public static readonly EntityInstanceProperty<OFAGGroupingHistogram, OFAGGroupingHistogramView> OFAGGroupingHistogramViewInstance = new EntityInstanceProperty<OFAGGroupingHistogram, OFAGGroupingHistogramView>();

		#region OFAGGroupingHistogramItems property

		/// <summary>
		/// Defines <see cref="EntityListProperty{TEntity, TView, TChildEntity, TChildView}"/> definition of the OFAGGroupingHistogramItems property.
		/// </summary>
		public static readonly EntityListProperty<OFAGGroupingHistogram, OFAGGroupingHistogramView, OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView>
			OFAGGroupingHistogramItemsProperty = new EntityListProperty<OFAGGroupingHistogram, OFAGGroupingHistogramView, OFAGGroupingHistogramItem, OFAGGroupingHistogramItemView>("OFAGGroupingHistogramItems");

		/// <summary>
		/// Gets the OFAGGroupingHistogramItems.
		/// </summary>
		public ListView<OFAGGroupingHistogramItemView> OFAGGroupingHistogramItems
		{
			// This property is read-only. The list instance comes from the EntityListProperty
			// descriptor, so callers change its contents rather than replacing it.
			get { return GetValue<ListView<OFAGGroupingHistogramItemView>>(OFAGGroupingHistogramItemsProperty); }
		}

		#endregion OFAGGroupingHistogramItems property

		#region TotalSurface property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the TotalSurface property.
		/// </summary>
		public static readonly EntityValueProperty<OFAGGroupingHistogram, OFAGGroupingHistogramView, decimal?> TotalSurfaceProperty = new EntityValueProperty<OFAGGroupingHistogram, OFAGGroupingHistogramView, decimal?>("TotalSurface");

		/// <summary>
		/// Gets or sets the TotalSurface.
		/// </summary>
		public decimal? TotalSurface
		{
			// TotalSurface is a separate entity value, not a sum of the items' Surface values
			// computed here. It can therefore be null even when items exist.
			get { return GetValue<decimal?>(TotalSurfaceProperty); }
			set { SetValue<decimal?>(TotalSurfaceProperty, value); }
		}

		#endregion TotalSurface property
	}
}
