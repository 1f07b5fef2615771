/*
 * Presents a FertiCeiling entity to the view layer. Static descriptors link each view property to
 * an entity member by name, and the getters and setters go through GetValue and SetValue with
 * those descriptors. Constructing a view attaches two handlers to the shared instance descriptor.
 * One fills defaults for a new entity from the parent specification, and the other sends the
 * pending entity to FertiCeilingRule for validation. A read-only description is looked up from the
 * calculation mode id.
 */
namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    using System;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using PV.Common.Fertilizing.FertiCeiling;
    using PV.Core.Fertilizing.FertiCeiling;

	public class FertiCeilingView : EntityViewBase<FertiCeiling>
	{
		public static readonly EntityInstanceProperty<FertiCeiling, FertiCeilingView> FertiCeilingViewInstance = new EntityInstanceProperty<FertiCeiling, FertiCeilingView>();

		public static readonly EntityValueProperty<FertiCeiling, FertiCeilingView, Guid> IdProperty = new EntityValueProperty<FertiCeiling, FertiCeilingView, Guid>("Id");

		public static readonly EntityValueProperty<FertiCeiling, FertiCeilingView, string> NameProperty = new EntityValueProperty<FertiCeiling, FertiCeilingView, string>("Name");

		public static readonly EntityValueProperty<FertiCeiling, FertiCeilingView, int?> FertiCeilingCalculModeIdProperty = new EntityValueProperty<FertiCeiling, FertiCeilingView, int?>("FertiCeilingCalculModeId");

		public static readonly EntityValueProperty<FertiCeiling, FertiCeilingView, short?> IsPastureReturnIncludedProperty = new EntityValueProperty<FertiCeiling, FertiCeilingView, short?>("IsPastureReturnIncluded");

		public static readonly EntityValueProperty<FertiCeiling, FertiCeilingView, int?> IsCropCeilingProperty = new EntityValueProperty<FertiCeiling, FertiCeilingView, int?>("IsCropCeiling");

		public static readonly EntityListProperty<FertiCeiling, FertiCeilingView, FertiCeilingCropGroup, FertiCeilingCropGroupView> FertiCeilingCropGroupsProperty = new EntityListProperty<FertiCeiling, FertiCeilingView, FertiCeilingCropGroup, FertiCeilingCropGroupView>("FertiCeilingCropGroups");

		public static readonly EntityValueProperty<FertiCeiling, FertiCeilingView, Guid> SpecificationIdProperty = new EntityValueProperty<FertiCeiling, FertiCeilingView, Guid>("SpecificationId");

		/// <summary>
		/// Caps Name at 35 characters. The cast to ValuePropertyDescriptor is needed to reach
		/// MaxLength.
		/// </summary>
		static FertiCeilingView()
		{
			((ValuePropertyDescriptor<FertiCeiling, FertiCeilingView, string>)NameProperty).MaxLength = 35;
		}

		public FertiCeilingView()
		{
			// The handlers go on the static descriptor that every FertiCeilingView shares, not on
			// this instance.
			FertiCeilingViewInstance.SetDefaultValues += FertiCeilingViewInstance_SetDefaultValues;
			FertiCeilingViewInstance.Validating += FertiCeilingViewInstance_Validating;
		}

		private void FertiCeilingViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<FertiCeiling, FertiCeilingView> e)
		{
			// The new entity is tied to the specification whose view is this view's parent, so
			// this view must be created under a SpecificationView.
			var specificationId = (e.EntityView.ParentView as SpecificationView).Id;
			FertiCeilingRule.InitializeFertiCeilingDefaultValues(e.NewEntity, specificationId);
		}

		private void FertiCeilingViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Fertilizing.FertiCeiling.FertiCeiling, FertiCeilingView> e)
		{
			// Validation checks UpdatingEntity, the pending state rather than the stored one, and
			// hands the rule's result to CheckBusinessResult.
			CheckBusinessResult(FertiCeilingRule.CheckFertiCeiling(e.EntityView.UpdatingEntity));
		}

		/// <summary>
		/// DependOn ties this value to FertiCeilingCalculModeId so it refreshes when the id
		/// changes. A null id is looked up as 0, and if no entity is found, the ?. yields a null
		/// description instead of throwing.
		/// </summary>
		[DependOn("FertiCeilingCalculModeId")]
		public string FertiCeilingCalculModeDescription => ((IObjectProvider)Module).InstanceFor(LookupFertiCeilingCalculModeDataProvider.Description).GetEntity((int)(FertiCeilingCalculModeId ?? default))?.Description;

		public Guid Id
		{
			get { return GetValue<Guid>(IdProperty); }
			set { SetValue<Guid>(IdProperty, value); }
		}

		public string Name
		{
			get { return GetValue<string>(NameProperty); }
			set { SetValue<string>(NameProperty, value); }
		}

		public int? FertiCeilingCalculModeId
		{
			get { return GetValue<int?>(FertiCeilingCalculModeIdProperty); }
			set { SetValue<int?>(FertiCeilingCalculModeIdProperty, value); }
		}

		public short? IsPastureReturnIncluded
		{
			get { return GetValue<short?>(IsPastureReturnIncludedProperty); }
			set { SetValue<short?>(IsPastureReturnIncludedProperty, value); }
		}

		public int? IsCropCeiling
		{
			get { return GetValue<int?>(IsCropCeilingProperty); }
			set { SetValue<int?>(IsCropCeilingProperty, value); }
		}

		/// <summary>
		/// There is no setter: the list instance is fixed, and rows are added or removed through
		/// the ListView itself.
		/// </summary>
		public ListView<FertiCeilingCropGroupView> FertiCeilingCropGroups
		{
			get { return GetValue<ListView<FertiCeilingCropGroupView>>(FertiCeilingCropGroupsProperty); }
		}

		public Guid SpecificationId
		{
			get { return GetValue<Guid>(SpecificationIdProperty); }
			set { SetValue<Guid>(SpecificationIdProperty, value); }
		}
	}
}
