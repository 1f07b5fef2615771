using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings.InputUnitSettings
{
	#region UnitSettings entity view

	/// <summary>
	/// View model of the UnitSettings entity for binding to view.
	/// </summary>
	public class UnitSettingsView : SettingsBaseView<UnitSettings>
	{

		#region Properties

		/// <summary>Gets the plotKindSurfaceUnitCollection entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<PlotKindSurfaceUnitView> PlotKindSurfaceUnitCollection
		{
			get { return GetValue(PlotKindSurfaceUnitCollectionProperty); }
		}

		/// <summary>Gets or sets the distanceUnitId entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid DistanceUnitId
		{
			get { return GetValue(DistanceUnitIdProperty); }
			set { SetValue(DistanceUnitIdProperty, value); }
		}

		/// <summary>Gets or sets the sprayVolumeUnitId entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid SprayVolumeUnitId
		{
			get { return GetValue(SprayVolumeUnitIdProperty); }
			set { SetValue(SprayVolumeUnitIdProperty, value); }
		}

		/// <summary>Gets or sets the pMGUnitId entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid PMGUnitId
		{
			get { return GetValue(PMGUnitIdProperty); }
			set { SetValue(PMGUnitIdProperty, value); }
		}

		/// <summary>Gets or sets the sowingDensityUnitId entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid SowingDensityUnitId
		{
			get { return GetValue(SowingDensityUnitIdProperty); }
			set { SetValue(SowingDensityUnitIdProperty, value); }
		}

		/// <summary>Gets or sets the thirdId entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ThirdId
		{
			get { return GetValue(ThirdIdProperty); }
			set { SetValue(ThirdIdProperty, value); }
		}
		#endregion

		#region Constructors, destructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public UnitSettingsView()
		{
		}
		#endregion

		#region Fields

		/// <summary>The instance entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<UnitSettings, UnitSettingsView> UnitSettingsViewInstance = new EntityInstanceProperty<UnitSettings, UnitSettingsView>();

		/// <summary>The PlotKindSurfaceUnitCollection entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<UnitSettings, UnitSettingsView, PlotKindSurfaceUnit, PlotKindSurfaceUnitView> PlotKindSurfaceUnitCollectionProperty = new EntityListProperty<UnitSettings, UnitSettingsView, PlotKindSurfaceUnit, PlotKindSurfaceUnitView>("PlotKindSurfaceUnitCollection");

		/// <summary>The distanceUnitId entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<UnitSettings, UnitSettingsView, Guid> DistanceUnitIdProperty = new EntityValueProperty<UnitSettings, UnitSettingsView, Guid>("DistanceUnitId");

		/// <summary>The sprayVolumeUnitId entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<UnitSettings, UnitSettingsView, Guid> SprayVolumeUnitIdProperty = new EntityValueProperty<UnitSettings, UnitSettingsView, Guid>("SprayVolumeUnitId");

		/// <summary>The pMGUnitId entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<UnitSettings, UnitSettingsView, Guid> PMGUnitIdProperty = new EntityValueProperty<UnitSettings, UnitSettingsView, Guid>("PMGUnitId");

		/// <summary>The sowingDensityUnitId entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<UnitSettings, UnitSettingsView, Guid> SowingDensityUnitIdProperty = new EntityValueProperty<UnitSettings, UnitSettingsView, Guid>("SowingDensityUnitId");

		/// <summary>The thirdId entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<UnitSettings, UnitSettingsView, Guid> ThirdIdProperty = new EntityValueProperty<UnitSettings, UnitSettingsView, Guid>("ThirdId");
		#endregion
	}
	#endregion
}
