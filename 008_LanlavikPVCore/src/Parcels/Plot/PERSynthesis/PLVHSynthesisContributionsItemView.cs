using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
  /// <summary>
  ///	Represents an PLVHSynthesisContributionsItem to manage in Views.
  /// </summary>  
  public class PLVHSynthesisContributionsItemView : EntityViewBase<PLVHSynthesisContributionsItem>
  {
		/// <summary>
		/// Defines <see cref="EntityInstanceProperty{TEntity, TView}"/> definition of the PLVHSynthesisContributionsItem property.
		/// </summary>
		public static readonly EntityInstanceProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView> PLVHSynthesisContributionsItemViewInstance = new EntityInstanceProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView>();

		#region Label property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the Label property.
		/// </summary>
		public static readonly EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, string> LabelProperty = new EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, string>("Label");

		/// <summary>
		/// Gets or sets the Label.
		/// </summary>
		public string Label
		{
			// Label is displayed as stored and is not passed through ApplicationResources the way
			// the histogram item's Name is.
			get { return GetValue<string>(LabelProperty); }
			set { SetValue<string>(LabelProperty, value); }
		}

		#endregion Label property

		#region MeadowsValue property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the MeadowsValue property.
		/// </summary>
		public static readonly EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, int?> MeadowsValueProperty = new EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, int?>("MeadowsValue");

		/// <summary>
		/// Gets or sets the MeadowsValue.
		/// </summary>
		public int? MeadowsValue
		{
			// The four contribution values are nullable ints. Null means no value for that source,
			// which is different from a contribution of zero.
			get { return GetValue<int?>(MeadowsValueProperty); }
			set { SetValue<int?>(MeadowsValueProperty, value); }
		}

		#endregion MeadowsValue property

		#region FoddersValue property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the FoddersValue property.
		/// </summary>
		public static readonly EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, int?> FoddersValueProperty = new EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, int?>("FoddersValue");

		/// <summary>
		/// Gets or sets the FoddersValue.
		/// </summary>
		public int? FoddersValue
		{
			// FoddersValue is independent of the other three contributions. No total or
			// consistency rule between them is enforced in this view.
			get { return GetValue<int?>(FoddersValueProperty); }
			set { SetValue<int?>(FoddersValueProperty, value); }
		}

		#endregion FoddersValue property

		#region SubProductsValue property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the SubProductsValue property.
		/// </summary>
		public static readonly EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, int?> SubProductsValueProperty = new EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, int?>("SubProductsValue");

		/// <summary>
		/// Gets or sets the SubProductsValue.
		/// </summary>
		public int? SubProductsValue
		{
			// The descriptor name "SubProductsValue" has to match the entity member exactly for
			// the binding to resolve.
			get { return GetValue<int?>(SubProductsValueProperty); }
			set { SetValue<int?>(SubProductsValueProperty, value); }
		}

		#endregion SubProductsValue property

		#region ConcentrateValue property

		/// <summary>
		/// Defines <see cref="EntityValueProperty{TEntity, TView, TValues}"/> definition of the ConcentrateValue property.
		/// </summary>
		public static readonly EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, int?> ConcentrateValueProperty = new EntityValueProperty<PLVHSynthesisContributionsItem, PLVHSynthesisContributionsItemView, int?>("ConcentrateValue");

		/// <summary>
		/// Gets or sets the ConcentrateValue.
		/// </summary>
		public int? ConcentrateValue
		{
			// ConcentrateValue is an int like the other contributions, while a need's Value is a
			// decimal, so comparing the two may require a conversion.
			get { return GetValue<int?>(ConcentrateValueProperty); }
			set { SetValue<int?>(ConcentrateValueProperty, value); }
		}

		#endregion ConcentrateValue property
	}
}
