#pragma warning disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit
{
	public class SpreadingUnitView : EntityViewBase<SpreadingUnit>, IMapObjectView
	{
		#region " Public static fields "
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView> SpreadingUnitViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView>();
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid>("Id");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid> FarmIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid>("FarmId");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid> MapObjectIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid>("MapObjectId");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid?> LandLenderIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid?>("LandLenderId");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string> CityIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string>("CityId");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, int?> CulturalPracticeIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, int?>("CulturalPracticeId");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string>("Name");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, decimal?> SurfaceProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, decimal?>("Surface");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, decimal?> PlanSurfaceProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, decimal?>("PlanSurface");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string> CadastralReferencesProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string>("CadastralReferences");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string> IsletReferenceProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string>("IsletReference");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string> CommentProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, string>("Comment");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, SPESpreadingSurface, SPESpreadingSurfaceView> SPESpreadingSurfacesProperty = new EntityListProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, SPESpreadingSurface, SPESpreadingSurfaceView>("SPESpreadingSurfaces");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Guid>("ObjectBusinessKindId");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, bool?> GrassingGapProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, bool?>("GrassingGap");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, SpreadingAbilities> AbilityProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, SpreadingAbilities>("Ability");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, bool?> MapEditerProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, bool?>("MapEditer");
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Lanlavik.PV.Common.Characteristic.DataCharacteristic, Lanlavik.PV.Core.Characteristic.InputCharacteristic.DataCharacteristicView> DataCharacteristicsProperty = new EntityListProperty<Lanlavik.PV.Common.Map.Spreading.SpreadingUnit, SpreadingUnitView, Lanlavik.PV.Common.Characteristic.DataCharacteristic, Lanlavik.PV.Core.Characteristic.InputCharacteristic.DataCharacteristicView>("DataCharacteristics");
		#endregion

		#region " Constructor "
		static SpreadingUnitView()
		{
		    SpreadingUnitViewInstance.Validating += SpreadingUnitViewInstance_Validating;
		    FarmIdProperty.Changed += (sender, e) => e.EntityView.FarmIdProperty_Changed(sender, e);
		    SpreadingUnitViewInstance.Initialized += (sender, e) => e.EntityView.SpreadingUnitViewInstance_Initialized(sender, e);
		    NameProperty.MaxLength = 35;
		    CadastralReferencesProperty.MaxLength = 100;
		    CommentProperty.MaxLength = 500;

		    IsletReferenceProperty.MaxLength = IsletView.CodeMaxLength;
		    if (IsletView.IsCodeNumericOnly)
		    {
		        IsletReferenceProperty.FilterChar = "0123456789";
		        IsletReferenceProperty.FilterCharMode = FilterCharMode.AllowFilter;
		    }
		}

		public SpreadingUnitView()
		{
		    this.IsVisibleInMaster = true;
		}

		private void SpreadingUnitViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<SpreadingUnit, SpreadingUnitView> e)
		{
		    this.CharacteristicValuesToDisplay = DataCharacteristicViewHelper.GetCharacteristicValuesToDisplay(DataCharacteristics);
		}

		void FarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SpreadingUnit, SpreadingUnitView, Guid> e)
		{
			// If null do nothing
			if (LandLenderId.IsNullOrEmpty())
		    {
		        return;
		    }

			var oldFarm = this.Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(e.OldValue);
			var newFarm = this.Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(e.CurrentValue);

			if (oldFarm == null || newFarm == null || oldFarm.FarmGroupId != newFarm.FarmGroupId || oldFarm.CompanyId != newFarm.CompanyId)
		    {
				// If not equals, remove LandLender
		        LandLenderId = null;
		    }
		}
		#endregion

		#region " Event Handler "
		private static void SpreadingUnitViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<SpreadingUnit, SpreadingUnitView> e)
		{
		    var module = e.EntityView.Module as InputSpreadingUnitModule;
		    if (module != null && module.IsNotNeededToValidate)
		    {
		        return;
		    }

		    var annexBusinessResult = new BusinessResult();
		    SpreadingUnitRule.CheckSpreadingUnit(e.EntityView.UpdatingEntity, annexBusinessResult);

		    e.BusinessResult.Merge(annexBusinessResult);
		}
		#endregion

		public Dictionary<Guid, DataCharacteristicView> CharacteristicValuesToDisplay { get; set; }

		public bool IsCancelableSelected { get; set; }

		public bool IsTrace
		{
			get { return false; }
			set
			{ }
		}

		public bool IsVisibleInMaster { get; set; }

		public string LabelObjectKind
		{
			get { return ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SpreadingUnit"); }
		}

		public decimal Length
		{
			get { return (decimal)LengthD; }
		}
		public double LengthD
		{
			get
			{
				GeoObject geoObject = GetGeoObjectRef();
				return geoObject != null ? geoObject.Geometry.Length() : 0;
			}
		}

		private GeoObject GetGeoObjectRef()
		{
			var inputSpreadingUnitModule = (InputSpreadingUnitModule)Module;

			return inputSpreadingUnitModule.ToolManager.IO.GetGeometryRef(inputSpreadingUnitModule.MapCategorySheetView.SheetId, MapObjectId);
		}

		public Guid MapObjectIdOnEntity
		{
			get { return Entity.MapObjectId; }
			set { Entity.MapObjectId = value; }
		}

		public ObjectBusinessKind ObjectBusinessKind
		{
			get
			{
			    if (!ObjectBusinessKindId.IsNullOrEmpty())
			    {
			        return this.Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[ObjectBusinessKindId];
			    }

			    return null;
			}
		}

		public string StatusBarLabel
		{
			get { return LabelObjectKind; }
		}

		public decimal Area
		{
			get { return (decimal)AreaD; }
		}
		public double AreaD
		{
			get
			{
				GeoObject geoObject = GetGeoObjectRef();
				return geoObject != null ? geoObject.Geometry.Area() : 0;
			}
		}

		public decimal SurfaceForLegend
		{
			get
			{
				var inputSpreadingUnitModule = (InputSpreadingUnitModule)Module;
				if (inputSpreadingUnitModule.SurfaceLookupUnit == null
					|| inputSpreadingUnitModule.SurfaceLookupUnit.Conversion == 0.0M)
				{
					return 0.0M;
				}

				// Convert surface to ha (used by engine and to retrieve image label)
				return Area / inputSpreadingUnitModule.SurfaceLookupUnit.Conversion;
			}
		}

		[DependOn("Name")]
		[DependOn("PlanSurface")]
		public string TitleImage
		{
			get
			{
				string surfaceFormated = "0";
				if (PlanSurface != null)
				{
					surfaceFormated = string.Format(CultureInfo.CurrentCulture, "{0:" + (Module as InputSpreadingUnitModule).SurfaceFormat + "}", PlanSurface);
				}

				return Name + " - " + surfaceFormated + " " + (Module as InputSpreadingUnitModule).SurfaceLookupUnit.Symbol;
			}
		}

		public void SetLength(double? length, UpdateInputMode updateMode)
		{
			throw new NotSupportedException();
		}

		public string SurfaceFormat
		{
			get
			{
			    if (!(Module is InputSpreadingUnitModule))
			    {
			        return null;
			    }

			    return (Module as InputSpreadingUnitModule).SurfaceFormat;
			}
		}

		public LookupUnit SurfaceLookupUnit
		{
			get
			{
			    if (!(Module is InputSpreadingUnitModule))
			    {
			        return null;
			    }

			    return (Module as InputSpreadingUnitModule).SurfaceLookupUnit;
			}
		}

		public void SetSurface(double? surface, UpdateInputMode updateMode)
		{
			// If entity is not being edited, begin edit
			if (!IsEditing)
			{
				this.BeginEdit();
			}

			if (updateMode == UpdateInputMode.UpdateAlways ||
				(updateMode == UpdateInputMode.UpdateIfEqual && PlanSurface != null && Surface != null && IsPlanSurfaceEqualSurface()))
			{
				this.Surface = (decimal)surface.Value;
			}

			this.PlanSurface = (decimal)surface.Value;
		}

		public bool IsPlanSurfaceEqualSurface()
		{
			int decimalNumber;

			decimalNumber = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == 4).DecimalNumber;

			return decimal.Round(Surface.Value, decimalNumber) == decimal.Round(PlanSurface.Value, decimalNumber);
		}

		[DependOn("Surface")]
		[DependOn("SPESpreadingSurfaces[AnyItems].SpreadingSurface")]
		public decimal NonSpreadingSurface
		{
			get
			{
			    var settings = SettingsManager.GetSettings<PlotSettings>();

			    return SpeHelper.NonSpreadingSurface(SPESpreadingSurfaces.Cast<ISPESpreadingSurfaceView>(), Surface.Value, settings);
			}
		}

		[DependOn("Surface")]
		public decimal CopySurface
		{
			get
			{
				return Surface.Value;
			}
			set
			{
				Surface = value;
			}
		}

		public List<ISPESpreadingSurfaceView> VisibleSPESpreadingSurfaces
		{
			get
			{
			    var settings = SettingsManager.GetSettings<PlotSettings>();
			    return SpeHelper.VisibleSpeSpreadingSurfaces(SPESpreadingSurfaces, settings).ToList();
			}
		}

		[DependOn("FarmId")]
		public RightType LandLenderThirdOverrideRightType
		{
			get
			{
			    if (!FarmId.IsNullOrEmpty())
			    {
			        return RightType.Readonly;
			    }

			    return RightType.Free;
			}
		}

		[DependOn("IsletReference")]
		public object IsletReferenceOrder
		{
			get
			{
			    if (IsletView.IsCodeNumericOnly)
			    {
			        int numeric;
			        if (int.TryParse(this.IsletReference, out numeric))
			        {
			            return numeric;
			        }

			        return -1;
			    }

			    return IsletReference;
			}
		}

		[DependOn("CityId")]
		public string CityCode
		{
			get
			{
			    if (this.CityId == null)
			    {
			        return null;
			    }

			    var businessResult = this.Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new Lanlavik.Progiciel.Data.PostalAddress.LocationFilter() { CityId = this.CityId });
			    this.CheckBusinessResult(businessResult);
			    return businessResult.Value.Code;
			}
		}
		#region " Public static properties "
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get
			{
				 return GetValue<Guid>(IdProperty);
			}
			set
			{
				SetValue(IdProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid FarmId
		{
			get
			{
				 return GetValue<Guid>(FarmIdProperty);
			}
			set
			{
				SetValue(FarmIdProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid MapObjectId
		{
			get
			{
				 return GetValue<Guid>(MapObjectIdProperty);
			}
			set
			{
				SetValue(MapObjectIdProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? LandLenderId
		{
			get
			{
				 return GetValue<Guid?>(LandLenderIdProperty);
			}
			set
			{
				SetValue(LandLenderIdProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CityId
		{
			get
			{
				 return GetValue<string>(CityIdProperty);
			}
			set
			{
				SetValue(CityIdProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? CulturalPracticeId
		{
			get
			{
				 return GetValue<int?>(CulturalPracticeIdProperty);
			}
			set
			{
				SetValue(CulturalPracticeIdProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get
			{
				 return GetValue<string>(NameProperty);
			}
			set
			{
				SetValue(NameProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? Surface
		{
			get
			{
				 return GetValue<decimal?>(SurfaceProperty);
			}
			set
			{
				SetValue(SurfaceProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? PlanSurface
		{
			get
			{
				 return GetValue<decimal?>(PlanSurfaceProperty);
			}
			set
			{
				SetValue(PlanSurfaceProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CadastralReferences
		{
			get
			{
				 return GetValue<string>(CadastralReferencesProperty);
			}
			set
			{
				SetValue(CadastralReferencesProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string IsletReference
		{
			get
			{
				 return GetValue<string>(IsletReferenceProperty);
			}
			set
			{
				SetValue(IsletReferenceProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Comment
		{
			get
			{
				 return GetValue<string>(CommentProperty);
			}
			set
			{
				SetValue(CommentProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<SPESpreadingSurfaceView> SPESpreadingSurfaces
		{
			get
			{
				 return GetValue<ListView<SPESpreadingSurfaceView>>(SPESpreadingSurfacesProperty);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ObjectBusinessKindId
		{
			get
			{
				 return GetValue<Guid>(ObjectBusinessKindIdProperty);
			}
			set
			{
				SetValue(ObjectBusinessKindIdProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? GrassingGap
		{
			get
			{
				 return GetValue<bool?>(GrassingGapProperty);
			}
			set
			{
				SetValue(GrassingGapProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public SpreadingAbilities Ability
		{
			get
			{
				 return GetValue<SpreadingAbilities>(AbilityProperty);
			}
			set
			{
				SetValue(AbilityProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? MapEditer
		{
			get
			{
				 return GetValue<bool?>(MapEditerProperty);
			}
			set
			{
				SetValue(MapEditerProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<Lanlavik.PV.Core.Characteristic.InputCharacteristic.DataCharacteristicView> DataCharacteristics
		{
			get
			{
				 return GetValue<ListView<Lanlavik.PV.Core.Characteristic.InputCharacteristic.DataCharacteristicView>>(DataCharacteristicsProperty);
			}
		}
		#endregion
	}
}
#pragma warning restore
