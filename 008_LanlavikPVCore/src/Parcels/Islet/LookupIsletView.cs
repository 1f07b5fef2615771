namespace Lanlavik.PV.Core.Parcels.Islet
{
	using System;
	using System.CodeDom.Compiler;
	using System.Globalization;
	using System.Linq;
	using Lanlavik.ComponentModel;
	using Lanlavik.Data;
	using Lanlavik.PV.Common.Parcel;
	using Lanlavik.PV.Common.Parcels;
	using Lanlavik.PV.Common.Parcels.Islet;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Core.List.Unit;
	using Lanlavik.PV.Core.Settings;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;

	/// <summary>
	/// La vue de <see cref="Lanlavik.PV.Core.Parcels.Islet.LookupIsletModule"/>.
	/// </summary>
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public class LookupIsletView : EntityViewBase<LookupIslet>
	{
		#region Propriétés de binding

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<LookupIslet, LookupIsletView> LookupIsletViewInstance = new EntityInstanceProperty<LookupIslet, LookupIsletView>();

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.Id.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, Guid> IdProperty = new EntityValueProperty<LookupIslet, LookupIsletView, Guid>(nameof(Id));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.Id.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get { return GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.Name.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, string> NameProperty = new EntityValueProperty<LookupIslet, LookupIsletView, string>(nameof(Name));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.Name.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get { return GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.Code.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<int>> CodeProperty = new EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<int>>(nameof(Code));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.Code.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> Code
		{
			get { return GetValue(CodeProperty); }
			set { SetValue(CodeProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.FarmId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, Guid> FarmIdProperty = new EntityValueProperty<LookupIslet, LookupIsletView, Guid>(nameof(FarmId));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.FarmId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid FarmId
		{
			get { return GetValue(FarmIdProperty); }
			set { SetValue(FarmIdProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.HarvestYearId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, Guid> HarvestYearIdProperty = new EntityValueProperty<LookupIslet, LookupIsletView, Guid>(nameof(HarvestYearId));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.HarvestYearId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid HarvestYearId
		{
			get { return GetValue(HarvestYearIdProperty); }
			set { SetValue(HarvestYearIdProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.CityId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, string> CityIdProperty = new EntityValueProperty<LookupIslet, LookupIsletView, string>(nameof(CityId));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.CityId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CityId
		{
			get { return GetValue(CityIdProperty); }
			set { SetValue(CityIdProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.CityName.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, string> CityNameProperty = new EntityValueProperty<LookupIslet, LookupIsletView, string>(nameof(CityName));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.CityName.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CityName
		{
			get { return GetValue(CityNameProperty); }
			set { SetValue(CityNameProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.SurfaceValue.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<decimal>> SurfaceValueProperty = new EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<decimal>>(nameof(SurfaceValue));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.SurfaceValue.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> SurfaceValue
		{
			get { return GetValue(SurfaceValueProperty); }
			set { SetValue(SurfaceValueProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.AspectId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, Guid> AspectIdProperty = new EntityValueProperty<LookupIslet, LookupIsletView, Guid>(nameof(AspectId));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.AspectId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid AspectId
		{
			get { return GetValue(AspectIdProperty); }
			set { SetValue(AspectIdProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.MapObjectId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<System.Guid>> MapObjectIdProperty = new EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<System.Guid>>(nameof(MapObjectId));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.MapObjectId.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> MapObjectId
		{
			get { return GetValue(MapObjectIdProperty); }
			set { SetValue(MapObjectIdProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.ANCode.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, string> ANCodeProperty = new EntityValueProperty<LookupIslet, LookupIsletView, string>(nameof(ANCode));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.ANCode.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ANCode
		{
			get { return GetValue(ANCodeProperty); }
			set { SetValue(ANCodeProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.PlotCount.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<int>> PlotCountProperty = new EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<int>>(nameof(PlotCount));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.PlotCount.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> PlotCount
		{
			get { return GetValue(PlotCountProperty); }
			set { SetValue(PlotCountProperty, value); }
		}

		/// <summary>
		/// Propriété de binding pour P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.SieCount.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<int>> SieCountProperty = new EntityValueProperty<LookupIslet, LookupIsletView, System.Nullable<int>>(nameof(SieCount));
		
		/// <summary>
		/// P:Lanlavik.PV.Core.Parcels.Islet.LookupIsletView.SieCount.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> SieCount
		{
			get { return GetValue(SieCountProperty); }
			set { SetValue(SieCountProperty, value); }
		}
		#endregion
		
		[DependOn(nameof(SurfaceValue))]
		public string Surface
		{
			get
			{
				if (this.Id == Guid.Empty)
				{
					return string.Empty;
				}

				var unitSettings = SettingsManager.GetSettings<UnitSettings>();
				var unitId = unitSettings.PlotKindSurfaceUnitCollection.First(item => item.PlotKindId == 2).UnitId;
				var unit = this.Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);

				var surfaceFormat = ParcelRule.SurfaceFormat(unitSettings, PlotKindSurfaceUnitType.Surface, true);
				var surfaceValueTemplate = string.Format(CultureInfo.InvariantCulture, "{{0:{0}}} {{1}}", surfaceFormat);

				return string.Format(CultureInfo.CurrentCulture, surfaceValueTemplate, this.SurfaceValue, unit.Symbol);
			}
		}
	}
}
