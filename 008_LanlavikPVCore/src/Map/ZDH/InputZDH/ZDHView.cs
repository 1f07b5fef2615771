using Lanlavik.Data;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Map.ZDH.InputZDH
{
	public class ZDHView : EntityViewBase<Common.Map.ZDH.ZDH>, IMapObjectView
	{
		[DependOn("ObjectBusinessKindId")]
		public Lanlavik.PV.Common.Map.Config.Sheet.ObjectBusinessKind ObjectBusinessKind
		{
			get
			{
				Common.Map.Config.Sheet.ObjectBusinessKind result = null;
				Module.InstanceFor<PV.Core.Map.Spreading.ObjectBusinessKindDataProvider>(PV.Core.Map.Spreading.ObjectBusinessKindDataProvider.Description).Content.TryGetValue(ObjectBusinessKindId, out result);
				return result;
			}
		}

		[DependOn("ObjectBusinessKindId")]
		public string LabelObjectKind
		{
			get
			{
				Common.Map.Config.Sheet.ObjectBusinessKind result = null;
				Module.InstanceFor<PV.Core.Map.Spreading.ObjectBusinessKindDataProvider>(PV.Core.Map.Spreading.ObjectBusinessKindDataProvider.Description).Content.TryGetValue(ObjectBusinessKindId, out result);
				if (result == null)
				{
					return string.Empty;
				}
				return result.Name;
			}
		}

		public bool IsCancelableSelected { get; set; }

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
			throw new NotSupportedException();
		}

		public void SetLength(double? length, UpdateInputMode updateMode)
		{
			throw new NotSupportedException();
		}

		public decimal Length
		{
			get
			{
				return 0;
			}
		}

		[DependOn("ObjectBusinessKindId")]
		public string TitleImage => ZDHNumber;

		[DependOn("ZDHNumber")]
		public string StatusBarLabel => ZDHNumber;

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

		public bool IsVisibleInMaster
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

		public decimal SurfaceForLegend => PlanSurface ?? 0;

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Common.Map.ZDH.ZDH, ZDHView> ZDHViewInstance = new EntityInstanceProperty<Common.Map.ZDH.ZDH, ZDHView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid> IdProperty = new EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid>("Id");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, string> ZDHNumberProperty = new EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, string>("ZDHNumber");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, int?> ZDHDensityIdProperty = new EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, int?>("ZDHDensityId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid> FarmIdProperty = new EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid>("FarmId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid> HarvestYearIdProperty = new EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid>("HarvestYearId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid> MapObjectIdProperty = new EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid>("MapObjectId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, Guid>("ObjectBusinessKindId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, decimal?> PlanSurfaceProperty = new EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, decimal?>("PlanSurface");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, bool?> MapEditerProperty = new EntityValueProperty<Common.Map.ZDH.ZDH, ZDHView, bool?>("MapEditer");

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
		public string ZDHNumber
		{
			get
			{
				return GetValue(ZDHNumberProperty);
			}
			set
			{
				SetValue(ZDHNumberProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? ZDHDensityId
		{
			get
			{
				return GetValue(ZDHDensityIdProperty);
			}
			set
			{
				SetValue(ZDHDensityIdProperty, value);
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
		public Guid HarvestYearId
		{
			get
			{
				return GetValue(HarvestYearIdProperty);
			}
			set
			{
				SetValue(HarvestYearIdProperty, value);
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
		public decimal? PlanSurface
		{
			get
			{
				return GetValue(PlanSurfaceProperty);
			}
			set
			{
				SetValue(PlanSurfaceProperty, value);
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
	}
}
