/*
 * Exposes the filter criteria of a PlotFilter entity as typed properties on a view object. For
 * each criterion, a static descriptor holds the entity property name, and an instance property
 * reads and writes through the inherited GetValue and SetValue, passing that descriptor. Plain
 * values, such as a Guid, an enum, a string or a nullable boolean, have a getter and a setter.
 * Lists of identifiers are handled as IList values, and the three nested filters (settings, action
 * filter, area) come back as their own view types through getters only.
 */
namespace Lanlavik.PV.Core.Parcels.Plot.PlotBusinessFilter
{
	/// <summary>
	/// The first generic argument of the base class and of every descriptor is PlotFilter, so the
	/// view and its descriptors are bound to that one entity type. Placing this view in a
	/// descriptor with another entity type will not compile.
	/// </summary>
	public class PlotFilterView : PV.Core.BusinessFilter.FilterBaseView<PV.Common.Parcels.Plot.PlotFilter>
	{
		/// <summary>
		/// This descriptor stands for the whole PlotFilter instance behind a PlotFilterView, not
		/// for one property. It has no name string, unlike every other descriptor here, and no
		/// property in this class reads or writes it.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView> PlotFilterViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView>();
		
		/// <summary>
		/// The descriptor's fourth type argument is the view type that GetValue returns for the
		/// nested PlotFilterSettings. The string must match the entity property name, so renaming
		/// the C# property alone does not change which data it binds to.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, PV.Common.Parcels.Plot.PlotFilterSettings, PlotFilterSettingsView> PlotFilterSettingsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, PV.Common.Parcels.Plot.PlotFilterSettings, PlotFilterSettingsView>("PlotFilterSettings");
		
		/// <summary>
		/// The constructor is empty, so no property gets a value here. Any starting values come
		/// from the base class or from later SetValue calls.
		/// </summary>
		public PlotFilterView()
		{
		}
		
		/// <summary>
		/// There is no setter, so code that uses this view cannot swap the nested settings view
		/// through this class. It can only read the view that GetValue returns for
		/// PlotFilterSettingsProperty.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotFilterSettingsView PlotFilterSettings
		{
			get
			{
				// The return needs no cast because the descriptor's generic arguments already make
				// GetValue return a PlotFilterSettingsView.
				return base.GetValue(PlotFilterSettingsProperty);
			}
		}
		
		/// <summary>
		/// The descriptor's value type is a non-nullable Guid, so this criterion has no null state,
		/// unlike the Nullable&lt;bool&gt; criteria below.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid> OldHarvestYearIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid>("OldHarvestYearId");
		
		/// <summary>
		/// Reading and writing both go through OldHarvestYearIdProperty. A getter and a setter that
		/// used different descriptors would store a value under one entity property and read it
		/// from another.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid OldHarvestYearId
		{
			get
			{
				return base.GetValue(OldHarvestYearIdProperty);
			}
			set
			{
				base.SetValue(OldHarvestYearIdProperty, value);
			}
		}
		
		/// <summary>
		/// The value type is the ActionStatuses enum, so GetValue and SetValue work on that enum
		/// directly.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, PV.Common.Action.ActionStatuses> ActionStatusesProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, PV.Common.Action.ActionStatuses>("ActionStatuses");
		
		/// <summary>
		/// Whatever enum value is assigned here is passed to SetValue unchanged, because the setter
		/// does no check or conversion.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PV.Common.Action.ActionStatuses ActionStatuses
		{
			get
			{
				return base.GetValue(ActionStatusesProperty);
			}
			set
			{
				base.SetValue(ActionStatusesProperty, value);
			}
		}
		
		/// <summary>
		/// EntityListPrimitiveProperty is used for lists of simple values (Guid or string here),
		/// while EntityReferenceProperty is used for nested filter views. Every list criterion in
		/// this class uses the former.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid> CropIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid>("CropIds");
		
		/// <summary>
		/// The setter takes a whole IList&lt;Guid&gt; and passes it to SetValue as one value. It
		/// adds no items one by one and merges nothing with an earlier list.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> CropIds
		{
			get
			{
				return base.GetValue(CropIdsProperty);
			}
			// The list reference is handed on as given, and this class adds no null or empty
			// check. What a null or empty list means as a criterion is up to the code that reads
			// it.
			set
			{
				base.SetValue(CropIdsProperty, value);
			}
		}
		
		/// <summary>
		/// This follows the same pattern as CropIdsProperty, with the name "VarietyIds" as its key,
		/// so each list criterion keeps its own stored value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid> VarietyIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid>("VarietyIds");
		
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> VarietyIds
		{
			get
			{
				return base.GetValue(VarietyIdsProperty);
			}
			set
			{
				base.SetValue(VarietyIdsProperty, value);
			}
		}
		
		/// <summary>
		/// The string "IsletIds" is the key passed to the descriptor's constructor. It must stay
		/// the same as the entity's property name, because the C# property name is not used as the
		/// key.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid> IsletIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid>("IsletIds");
		
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> IsletIds
		{
			get
			{
				return base.GetValue(IsletIdsProperty);
			}
			set
			{
				base.SetValue(IsletIdsProperty, value);
			}
		}
		
		/// <summary>
		/// This is the only list descriptor whose item type is string rather than Guid. Its type
		/// argument is string, while the property below writes System.String, but both name the
		/// same type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, string> CityIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, string>("CityIds");
		
		/// <summary>
		/// Because the items are strings, the values in this list need not have the Guid form that
		/// the other identifier lists use.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.String> CityIds
		{
			get
			{
				return base.GetValue(CityIdsProperty);
			}
			set
			{
				base.SetValue(CityIdsProperty, value);
			}
		}
		
		/// <summary>
		/// A Nullable&lt;bool&gt; criterion can be true, false or null. It is stored as one value
		/// through this descriptor.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Nullable<global::System.Boolean>> WithDiagnosisInfoProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Nullable<global::System.Boolean>>("WithDiagnosisInfo");
		
		/// <summary>
		/// The getter returns the nullable value as stored, without turning null into false, so
		/// callers must handle all three states.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<bool> WithDiagnosisInfo
		{
			get
			{
				return base.GetValue(WithDiagnosisInfoProperty);
			}
			set
			{
				base.SetValue(WithDiagnosisInfoProperty, value);
			}
		}
		
		/// <summary>
		/// This is another Guid list descriptor. It is kept apart from SpecificationIds and
		/// SupportIds even though it has the same type, because each name string is its own key.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid> OADFertilizingIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid>("OADFertilizingIds");
		
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> OADFertilizingIds
		{
			get
			{
				return base.GetValue(OADFertilizingIdsProperty);
			}
			set
			{
				base.SetValue(OADFertilizingIdsProperty, value);
			}
		}
		
		/// <summary>
		/// This is a three-state flag with the same shape as WithDiagnosisInfoProperty. Only the
		/// name string "OnlyWithGeometry" separates the stored values.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Nullable<global::System.Boolean>> OnlyWithGeometryProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Nullable<global::System.Boolean>>("OnlyWithGeometry");
		
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<bool> OnlyWithGeometry
		{
			get
			{
				return base.GetValue(OnlyWithGeometryProperty);
			}
			set
			{
				base.SetValue(OnlyWithGeometryProperty, value);
			}
		}
		
		/// <summary>
		/// This is a Guid list keyed by "SpecificationIds". Its getter and setter pass this
		/// descriptor, so assigning it leaves the other Guid lists unchanged.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid> SpecificationIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid>("SpecificationIds");
		
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> SpecificationIds
		{
			get
			{
				return base.GetValue(SpecificationIdsProperty);
			}
			set
			{
				base.SetValue(SpecificationIdsProperty, value);
			}
		}
		
		/// <summary>
		/// This is a Guid list keyed by "SupportIds". Like the other list descriptors, it is static
		/// readonly and shared by every PlotFilterView instance, while the values stay per
		/// instance.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid> SupportIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid>("SupportIds");
		
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> SupportIds
		{
			get
			{
				return base.GetValue(SupportIdsProperty);
			}
			set
			{
				base.SetValue(SupportIdsProperty, value);
			}
		}
		
		/// <summary>
		/// This reference descriptor nests an ActionFilter entity and returns it as the
		/// ActionFilterView from the Action namespace. That lets action criteria sit inside the
		/// plot filter.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, PV.Common.Action.ActionFilter, PV.Core.Action.ActionBusinessFilter.ActionFilterView> ActionFilterProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, PV.Common.Action.ActionFilter, PV.Core.Action.ActionBusinessFilter.ActionFilterView>("ActionFilter");
		
		/// <summary>
		/// The property is get-only like the other nested views, so action criteria are set through
		/// the properties of the returned ActionFilterView rather than by assigning a new one.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PV.Core.Action.ActionBusinessFilter.ActionFilterView ActionFilter
		{
			get
			{
				return base.GetValue(ActionFilterProperty);
			}
		}
		
		/// <summary>
		/// The nested area filter maps the AreaFilter entity to AreaFilterView under the name
		/// "Area". The descriptor field is called AreaProperty, not AreaFilterProperty, because its
		/// name follows the name string.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, PV.Common.Parcels.AreaFilter, PV.Core.Parcels.AreaFilterView> AreaProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, PV.Common.Parcels.AreaFilter, PV.Core.Parcels.AreaFilterView>("Area");
		
		/// <summary>
		/// Area has no setter, so area criteria are changed through the returned AreaFilterView.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PV.Core.Parcels.AreaFilterView Area
		{
			get
			{
				return base.GetValue(AreaProperty);
			}
		}
		
		/// <summary>
		/// This is the only single string criterion in this class. SetValue will take null or an
		/// empty string, since nothing here checks the value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.String> BlockNumberProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.String>("BlockNumber");
		
		/// <summary>
		/// BlockNumber is passed through unchanged, with no trimming or format check, before
		/// SetValue.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.String BlockNumber
		{
			get
			{
				return base.GetValue(BlockNumberProperty);
			}
			set
			{
				base.SetValue(BlockNumberProperty, value);
			}
		}
		
		/// <summary>
		/// This Guid list is kept separate from CropIds even though both hold crop identifiers.
		/// Each has its own name string, so setting one does not fill in the other.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid> PACCropIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Guid>("PACCropIds");
		
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> PACCropIds
		{
			get
			{
				return base.GetValue(PACCropIdsProperty);
			}
			set
			{
				base.SetValue(PACCropIdsProperty, value);
			}
		}
		
		/// <summary>
		/// This is a three-state flag like the other Nullable&lt;bool&gt; criteria, stored under
		/// "AddSupplyOrder".
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Nullable<global::System.Boolean>> AddSupplyOrderProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Nullable<global::System.Boolean>>("AddSupplyOrder");
		
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<bool> AddSupplyOrder
		{
			get
			{
				return base.GetValue(AddSupplyOrderProperty);
			}
			set
			{
				base.SetValue(AddSupplyOrderProperty, value);
			}
		}
		
		/// <summary>
		/// This is the last descriptor in the class, a three-state flag named "CropCycleComplete".
		/// Static fields are set up in the order they are written, so all descriptors exist before
		/// any instance property can use them.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Nullable<global::System.Boolean>> CropCycleCompleteProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<PV.Common.Parcels.Plot.PlotFilter, PlotFilterView, global::System.Nullable<global::System.Boolean>>("CropCycleComplete");
		
		/// <summary>
		/// The getter and setter follow the same pattern as the other Nullable&lt;bool&gt;
		/// properties, and null passes through both without change.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<bool> CropCycleComplete
		{
			get
			{
				return base.GetValue(CropCycleCompleteProperty);
			}
			set
			{
				base.SetValue(CropCycleCompleteProperty, value);
			}
		}
	}
}
