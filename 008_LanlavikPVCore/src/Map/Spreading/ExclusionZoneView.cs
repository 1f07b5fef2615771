using Lanlavik.ComponentModel;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.IC.Common.Linq;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public class ExclusionZoneView : EntityViewBase<ExclusionZone>, IMapObjectView
	{
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ExclusionZone, ExclusionZoneView> ExclusionZoneViewInstance = new EntityInstanceProperty<ExclusionZone, ExclusionZoneView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid> IdProperty = new EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid>("Id");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid> ExclusionCauseIdProperty = new EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid>("ExclusionCauseId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid> FarmIdProperty = new EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid>("FarmId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid> MapObjectIdProperty = new EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid>("MapObjectId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid>("ObjectBusinessKindId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid> SPEKindIdProperty = new EntityValueProperty<ExclusionZone, ExclusionZoneView, Guid>("SPEKindId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExclusionZone, ExclusionZoneView, double?> DistanceProperty = new EntityValueProperty<ExclusionZone, ExclusionZoneView, double?>("Distance");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ExclusionZone, ExclusionZoneView, bool?> MapEditerProperty = new EntityValueProperty<ExclusionZone, ExclusionZoneView, bool?>("MapEditer");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get
			{
				return GetValue(IdProperty);
			}
			set
			{
				SetValue(IdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ExclusionCauseId
		{
			get
			{
				return GetValue(ExclusionCauseIdProperty);
			}
			set
			{
				SetValue(ExclusionCauseIdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid FarmId
		{
			get
			{
				return GetValue(FarmIdProperty);
			}
			set
			{
				SetValue(FarmIdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid MapObjectId
		{
			get
			{
				return GetValue(MapObjectIdProperty);
			}
			set
			{
				SetValue(MapObjectIdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ObjectBusinessKindId
		{
			get
			{
				return GetValue(ObjectBusinessKindIdProperty);
			}
			set
			{
				SetValue(ObjectBusinessKindIdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid SPEKindId
		{
			get
			{
				return GetValue(SPEKindIdProperty);
			}
			set
			{
				SetValue(SPEKindIdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public double? Distance
		{
			get
			{
				return GetValue(DistanceProperty);
			}
			set
			{
				SetValue(DistanceProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? MapEditer
		{
			get
			{
				return GetValue(MapEditerProperty);
			}
			set
			{
				SetValue(MapEditerProperty, value);
			}
		}

		public ExclusionZoneView()
		{
			IsVisibleInMaster = true;
		}

		private GeoObject GetGeoObjectRef()
		{
			InputExclusionZoneModule module = (InputExclusionZoneModule)base.Module;
			return module.ToolManager.IO.GetGeometryRef(module.MapCategorySheetView.SheetId, MapObjectId);
		}

		public Guid MapObjectIdOnEntity
		{
			get
			{
				return base.Entity.MapObjectId;
			}
			set
			{
				base.Entity.MapObjectId = value;
			}
		}

		public void SetSurface(double? surface, UpdateInputMode updateMode)
		{
		}

		public void SetLength(double? length, UpdateInputMode updateMode)
		{
		}

		public string TitleImage => LabelObjectKind;

		public string StatusBarLabel => LabelObjectKind;

		public bool IsVisibleInMaster
		{
			get;
			set;
		}

		public decimal SurfaceForLegend
		{
			get
			{
				InputExclusionZoneModule module = (InputExclusionZoneModule)base.Module;
				if (module.SurfaceLookupUnit != null && module.SurfaceLookupUnit.Conversion != 0.0m)
				{
					return Area / module.SurfaceLookupUnit.Conversion;
				}
				return 0.0m;
			}
		}

		public decimal Length => (decimal)LengthD;

		public decimal Area => (decimal)AreaD;

		public double LengthD
		{
			get
			{
				GeoObject go = GetGeoObjectRef();
				if (go != null)
				{
					return go.Geometry.Length();
				}
				return 0.0;
			}
		}

		public double AreaD
		{
			get
			{
				GeoObject go = GetGeoObjectRef();
				if (go != null)
				{
					return go.Geometry.Area();
				}
				return 0.0;
			}
		}

		private ObjectBusinessKind GetObjectBusinessKind()
		{
			return ((IObjectProvider)base.Module).InstanceFor<ObjectBusinessKindDataProvider>((IObjectDescription<ObjectBusinessKindDataProvider>)ObjectBusinessKindDataProvider.Description).Content[ObjectBusinessKindId];
		}

		public ObjectBusinessKind ObjectBusinessKind => GetObjectBusinessKind();

		public ObjectKind ObjectKind => GetObjectBusinessKind().ObjectKind;

		public string LabelObjectKind => GetObjectBusinessKind().Name;

		public bool IsCancelableSelected
		{
			get;
			set;
		}

		public bool IsTrace
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		private LookupFarm GetFarm()
		{
			return ((IObjectProvider)base.Module).InstanceFor<LookupFarmDataProvider>((IObjectDescription<LookupFarmDataProvider>)LookupFarmDataProvider.Description).GetEntity(FarmId);
		}

		public string Farm => GetFarm().Name;

		private ExclusionCause ExclusionCause
		{
			get
			{
				ExclusionCauseDataProvider excCauseDataProvider = ((IObjectProvider)base.Module).InstanceFor<ExclusionCauseDataProvider>((IObjectDescription<ExclusionCauseDataProvider>)ExclusionCauseDataProvider.Description);
				excCauseDataProvider.Load(YieldExtensions.Yield(ExclusionCauseId));
				return excCauseDataProvider.Content[ExclusionCauseId];
			}
		}

		private ObjectBusinessKind ExclusionCauseKind => ((IObjectProvider)base.Module).InstanceFor<ObjectBusinessKindDataProvider>((IObjectDescription<ObjectBusinessKindDataProvider>)ObjectBusinessKindDataProvider.Description).Content[ExclusionCause.ObjectBusinessKindId];

		public string LabelCauseKind => ExclusionCauseKind.Name;
	}
}
