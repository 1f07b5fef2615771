using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings.InputUnitSettings
{
	#region PlotKindSurfaceUnit entity view

	/// <summary>
	/// View model of the PlotKindSurfaceUnit entity for binding to view.
	/// </summary>
	public class PlotKindSurfaceUnitView : EntityViewBase<PlotKindSurfaceUnit>
	{

		#region Properties

		/// <summary>Gets or sets the decimalNumberKinds entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public UnitDecimalNumberKinds DecimalNumberKinds
		{
			get { return GetValue(DecimalNumberKindsProperty); }
			set { SetValue(DecimalNumberKindsProperty, value); }
		}

		/// <summary>Gets or sets the decimalNumber entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? DecimalNumber
		{
			get { return GetValue(DecimalNumberProperty); }
			set { SetValue(DecimalNumberProperty, value); }
		}

		/// <summary>Gets or sets the plotKindId entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? PlotKindId
		{
			get { return GetValue(PlotKindIdProperty); }
			set { SetValue(PlotKindIdProperty, value); }
		}

		/// <summary>Gets or sets the unitId entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid UnitId
		{
			get { return GetValue(UnitIdProperty); }
			set { SetValue(UnitIdProperty, value); }
		}

		/// <summary>Gets or sets the domainId entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? DomainId
		{
			get { return GetValue(DomainIdProperty); }
			set { SetValue(DomainIdProperty, value); }
		}

		public bool IsVisible
		{
			get { return !(PlotKindId == 2 && FunctionManager.Instance.GetFunction("24") != null && FunctionManager.Instance.GetFunction("24").RightType == RightType.None); }
		}
		#endregion

		#region Constructors, destructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public PlotKindSurfaceUnitView()
		{
		}
		#endregion

		#region Fields

		/// <summary>The instance entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView> PlotKindSurfaceUnitViewInstance = new EntityInstanceProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView>();

		/// <summary>The decimalNumberKinds entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, UnitDecimalNumberKinds> DecimalNumberKindsProperty = new EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, UnitDecimalNumberKinds>("DecimalNumberKinds");

		/// <summary>The decimalNumber entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, int?> DecimalNumberProperty = new EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, int?>("DecimalNumber");

		/// <summary>The plotKindId entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, int?> PlotKindIdProperty = new EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, int?>("PlotKindId");

		/// <summary>The unitId entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, Guid> UnitIdProperty = new EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, Guid>("UnitId");

		/// <summary>The domainId entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, int?> DomainIdProperty = new EntityValueProperty<PlotKindSurfaceUnit, PlotKindSurfaceUnitView, int?>("DomainId");
		#endregion
	}
	#endregion
}
