using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
  /// <summary>
  ///	Represents an PLVHSynthesisNeedsItem to manage in Views.
  /// </summary>  
  public class PLVHSynthesisNeedsItemView : EntityViewBase<PLVHSynthesisNeedsItem>
  {
		#region PLVHSynthesisNeedsItemViewInstance property

		/// <summary>
		/// Defines <see cref="EntityInstanceProperty{TEntity, TView}"/> definition of the PLVHSynthesisNeedsItem property.
		/// </summary>
		public static readonly EntityInstanceProperty<PLVHSynthesisNeedsItem, PLVHSynthesisNeedsItemView> PLVHSynthesisNeedsItemViewInstance = new EntityInstanceProperty<PLVHSynthesisNeedsItem, PLVHSynthesisNeedsItemView>();

		#endregion PLVHSynthesisNeedsItemViewInstance property

		#region Label property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the Label property.
		/// </summary>
		public static readonly EntityValueProperty<PLVHSynthesisNeedsItem, PLVHSynthesisNeedsItemView, string> LabelProperty = new EntityValueProperty<PLVHSynthesisNeedsItem, PLVHSynthesisNeedsItemView, string>("Label");

		/// <summary>
		/// Gets or sets the Label.
		/// </summary>
		public string Label
		{
			// Label is taken from the entity as is and is not resolved through application
			// resources here.
			get { return GetValue<string>(LabelProperty); }
			set { SetValue<string>(LabelProperty, value); }
		}

		#endregion Label property

		#region Value property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the Value property.
		/// </summary>
		public static readonly EntityValueProperty<PLVHSynthesisNeedsItem, PLVHSynthesisNeedsItemView, decimal?> ValueProperty = new EntityValueProperty<PLVHSynthesisNeedsItem, PLVHSynthesisNeedsItemView, decimal?>("Value");

		/// <summary>
		/// Gets or sets the Value.
		/// </summary>
		public decimal? Value
		{
			// Value is a nullable decimal, so a need with no value set shows as null rather than
			// zero.
			get { return GetValue<decimal?>(ValueProperty); }
			set { SetValue<decimal?>(ValueProperty, value); }
		}

		#endregion Value property
	}
}
