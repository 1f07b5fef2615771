namespace Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter
{
	/// <summary>
	/// Filter view
	/// </summary>
	public class FertiPlotFilterView : global::Lanlavik.PV.Core.BusinessFilter.FilterBaseView<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter>
	{
		/// <summary>
		/// Property of IsFertiPlotCreating
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.Boolean> IsFertiPlotCreating
		{
			get
			{
				return this.GetValue<global::System.Nullable<global::System.Boolean>>(IsFertiPlotCreatingProperty);
			}
			set
			{
				this.SetValue<global::System.Nullable<global::System.Boolean>>(IsFertiPlotCreatingProperty, value);
			}
		}
		
		/// <summary>
		/// Property of FertiPlotAdviceKind
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::Lanlavik.PV.Common.Fertilizing.FertiPlotAdviceKind FertiPlotAdviceKind
		{
			get
			{
				return this.GetValue<global::Lanlavik.PV.Common.Fertilizing.FertiPlotAdviceKind>(FertiPlotAdviceKindProperty);
			}
			set
			{
				this.SetValue<global::Lanlavik.PV.Common.Fertilizing.FertiPlotAdviceKind>(FertiPlotAdviceKindProperty, value);
			}
		}
		
		/// <summary>
		/// Property of FertiPlotInfoLevels
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::Lanlavik.PV.Common.Fertilizing.FertiPlotInfoLevels FertiPlotInfoLevels
		{
			get
			{
				return this.GetValue<global::Lanlavik.PV.Common.Fertilizing.FertiPlotInfoLevels>(FertiPlotInfoLevelsProperty);
			}
			set
			{
				this.SetValue<global::Lanlavik.PV.Common.Fertilizing.FertiPlotInfoLevels>(FertiPlotInfoLevelsProperty, value);
			}
		}
		
		/// <summary>
		/// Property of PlotIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> PlotIds
		{
			get
			{
				return this.GetValue<global::System.Collections.Generic.IList<global::System.Guid>>(PlotIdsProperty);
			}
			set
			{
				this.SetValue<global::System.Collections.Generic.IList<global::System.Guid>>(PlotIdsProperty, value);
			}
		}
		
		/// <summary>
		/// Property of IsClosedAdvice
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.Int16> IsClosedAdvice
		{
			get
			{
				return this.GetValue<global::System.Nullable<global::System.Int16>>(IsClosedAdviceProperty);
			}
			set
			{
				this.SetValue<global::System.Nullable<global::System.Int16>>(IsClosedAdviceProperty, value);
			}
		}
		
		/// <summary>
		/// Property of CropIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> CropIds
		{
			get
			{
				return this.GetValue<global::System.Collections.Generic.IList<global::System.Guid>>(CropIdsProperty);
			}
			set
			{
				this.SetValue<global::System.Collections.Generic.IList<global::System.Guid>>(CropIdsProperty, value);
			}
		}
		
		/// <summary>
		/// Property of VarietyIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> VarietyIds
		{
			get
			{
				return this.GetValue<global::System.Collections.Generic.IList<global::System.Guid>>(VarietyIdsProperty);
			}
			set
			{
				this.SetValue<global::System.Collections.Generic.IList<global::System.Guid>>(VarietyIdsProperty, value);
			}
		}
		
		/// <summary>
		/// Property of CityIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.String> CityIds
		{
			get
			{
				return this.GetValue<global::System.Collections.Generic.IList<global::System.String>>(CityIdsProperty);
			}
			set
			{
				this.SetValue<global::System.Collections.Generic.IList<global::System.String>>(CityIdsProperty, value);
			}
		}
		
		/// <summary>
		/// Property of OADFertilizingIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Collections.Generic.IList<global::System.Guid> OADFertilizingIds
		{
			get
			{
				return this.GetValue<global::System.Collections.Generic.IList<global::System.Guid>>(OADFertilizingIdsProperty);
			}
			set
			{
				this.SetValue<global::System.Collections.Generic.IList<global::System.Guid>>(OADFertilizingIdsProperty, value);
			}
		}
		/// <summary>
		/// Reference on Instance
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView> FertiPlotFilterViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView>();

		/// <summary>
		/// Id of property of IsFertiPlotCreating
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Nullable<global::System.Boolean>> IsFertiPlotCreatingProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Nullable<global::System.Boolean>>("IsFertiPlotCreating");
		
		/// <summary>
		/// Id of property of FertiPlotAdviceKind
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::Lanlavik.PV.Common.Fertilizing.FertiPlotAdviceKind> FertiPlotAdviceKindProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::Lanlavik.PV.Common.Fertilizing.FertiPlotAdviceKind>("FertiPlotAdviceKind");
		
		/// <summary>
		/// Id of property of FertiPlotInfoLevels
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::Lanlavik.PV.Common.Fertilizing.FertiPlotInfoLevels> FertiPlotInfoLevelsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::Lanlavik.PV.Common.Fertilizing.FertiPlotInfoLevels>("FertiPlotInfoLevels");
		
		/// <summary>
		/// Id of property of PlotIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Guid> PlotIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Guid>("PlotIds");
		
		/// <summary>
		/// Id of property of IsClosedAdvice
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Nullable<global::System.Int16>> IsClosedAdviceProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Nullable<global::System.Int16>>("IsClosedAdvice");
		
		/// <summary>
		/// Id of property of CropIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Guid> CropIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Guid>("CropIds");
		
		/// <summary>
		/// Id of property of VarietyIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Guid> VarietyIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Guid>("VarietyIds");
		
		/// <summary>
		/// Id of property of CityIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.String> CityIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.String>("CityIds");
		
		/// <summary>
		/// Id of property of OADFertilizingIds
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Guid> OADFertilizingIdsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Fertilizing.FertiPlotFilter, global::Lanlavik.PV.Core.Fertilizing.FertiPlotBusinessFilter.FertiPlotFilterView, global::System.Guid>("OADFertilizingIds");
	}
}
