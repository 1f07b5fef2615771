/*
 * Presents one excluded-area entity as a map object. Stored fields are read and written through
 * the base GetValue/SetValue, keyed by the static descriptors. Length and area are recomputed on
 * each read from the geometry that the owning module's tool manager returns for the current sheet
 * and MapObjectId. Plot, farm and object-kind labels are also looked up through data providers
 * obtained from the module on every access. Nothing is cached here, so each read repeats its
 * lookup.
 */
using System;
using System.Runtime.CompilerServices;
using Lanlavik.ComponentModel;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Spreading.SpeCalculated;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Measures are read-only through this IMapObjectView: SetSurface and SetLength always throw
    /// NotSupportedException.
    /// </summary>
    public class ExcludedAreaUiView : EntityViewBase<ExcludedAreaUi>, IMapObjectView
	{
		public Guid Id
		{
			get
			{
				return base.GetValue<Guid>(ExcludedAreaUiView.IdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedAreaUiView.IdProperty, value);
			}
		}

		public Guid PlotId
		{
			get
			{
				return base.GetValue<Guid>(ExcludedAreaUiView.PlotIdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedAreaUiView.PlotIdProperty, value);
			}
		}

		public Guid MapObjectId
		{
			get
			{
				return base.GetValue<Guid>(ExcludedAreaUiView.MapObjectIdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedAreaUiView.MapObjectIdProperty, value);
			}
		}

		public Guid ObjectBusinessKindId
		{
			get
			{
				return base.GetValue<Guid>(ExcludedAreaUiView.ObjectBusinessKindIdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedAreaUiView.ObjectBusinessKindIdProperty, value);
			}
		}

		public Guid SPEKindId
		{
			get
			{
				return base.GetValue<Guid>(ExcludedAreaUiView.SPEKindIdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedAreaUiView.SPEKindIdProperty, value);
			}
		}

		public ListView<SpeCalculatedCauseView> Causes
		{
			get
			{
				return base.GetValue<ListView<SpeCalculatedCauseView>>(ExcludedAreaUiView.CausesProperty);
			}
		}

		public bool? MapEditer
		{
			get
			{
				return base.GetValue<bool?>(ExcludedAreaUiView.MapEditerProperty);
			}
			set
			{
				base.SetValue<bool?>(ExcludedAreaUiView.MapEditerProperty, value);
			}
		}

		/// <summary>
		/// Each descriptor holds the field name passed to it and is the key that the accessors
		/// above hand to GetValue and SetValue. Causes has no setter, so its list view is only
		/// read.
		/// </summary>
		public static readonly EntityInstanceProperty<ExcludedAreaUi, ExcludedAreaUiView> ExcludedAreaUiViewInstance = new EntityInstanceProperty<ExcludedAreaUi, ExcludedAreaUiView>();

		public static readonly EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid> IdProperty = new EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid>("Id");

		public static readonly EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid> PlotIdProperty = new EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid>("PlotId");

		public static readonly EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid> MapObjectIdProperty = new EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid>("MapObjectId");

		public static readonly EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid>("ObjectBusinessKindId");

		public static readonly EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid> SPEKindIdProperty = new EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, Guid>("SPEKindId");

		public static readonly EntityListProperty<ExcludedAreaUi, ExcludedAreaUiView, SpeCalculatedCause, SpeCalculatedCauseView> CausesProperty = new EntityListProperty<ExcludedAreaUi, ExcludedAreaUiView, SpeCalculatedCause, SpeCalculatedCauseView>("Causes");

		public static readonly EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, bool?> MapEditerProperty = new EntityValueProperty<ExcludedAreaUi, ExcludedAreaUiView, bool?>("MapEditer");

		/// <summary>
		/// New views start visible in the master list. IsVisibleInMaster is a plain auto-property
		/// that callers may change later.
		/// </summary>
		public ExcludedAreaUiView()
		{
			this.IsVisibleInMaster = true;
		}

		/// <summary>
		/// Module must be an InputExcludedAreaModule, or the cast throws InvalidCastException. The
		/// geometry is looked up by the module's current SheetId and this view's MapObjectId, so
		/// changing either changes what Length and Area report.
		/// </summary>
		private GeoObject GetGeoObjectRef()
		{
			InputExcludedAreaModule inputExcludedAreaModule = (InputExcludedAreaModule)base.Module;
			return inputExcludedAreaModule.ToolManager.IO.GetGeometryRef(inputExcludedAreaModule.MapCategorySheetView.SheetId, this.MapObjectId);
		}

		/// <summary>
		/// Reads and writes MapObjectId on the entity itself, bypassing the MapObjectIdProperty
		/// descriptor that MapObjectId goes through.
		/// </summary>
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

		/// <summary>
		/// The image title is the plot's name, resolved through GetPlot on each read.
		/// </summary>
		public string TitleImage
		{
			get
			{
				return this.Plot;
			}
		}

		public string StatusBarLabel
		{
			get
			{
				return this.LabelObjectKind;
			}
		}

		public bool IsVisibleInMaster { get; set; }

		/// <summary>
		/// Area expressed in the module's surface unit: an Area of 25000 with a Conversion of 10000
		/// gives 2.5. Returns zero when no unit is set or its conversion is zero, which also keeps
		/// the decimal division from throwing DivideByZeroException.
		/// </summary>
		public decimal SurfaceForLegend
		{
			get
			{
				InputExcludedAreaModule inputExcludedAreaModule = (InputExcludedAreaModule)base.Module;
				if (inputExcludedAreaModule.SurfaceLookupUnit != null && inputExcludedAreaModule.SurfaceLookupUnit.Conversion != decimal.Zero)
				{
					return this.Area / inputExcludedAreaModule.SurfaceLookupUnit.Conversion;
				}
				return decimal.Zero;
			}
		}

		/// <summary>
		/// The double-to-decimal cast throws OverflowException if the geometry yields NaN, infinity
		/// or a value beyond the decimal range.
		/// </summary>
		public decimal Length
		{
			get
			{
				return (decimal)this.LengthD;
			}
		}

		public decimal Area
		{
			get
			{
				return (decimal)this.AreaD;
			}
		}

		/// <summary>
		/// Falls back to 0 when no geometry is found for the current sheet and map object, so a
		/// missing shape reads as zero length rather than an error.
		/// </summary>
		public double LengthD
		{
			get
			{
				GeoObject geoObjectRef = this.GetGeoObjectRef();
				if (geoObjectRef != null)
				{
					return geoObjectRef.Geometry.Length();
				}
				return 0.0;
			}
		}

		public double AreaD
		{
			get
			{
				GeoObject geoObjectRef = this.GetGeoObjectRef();
				if (geoObjectRef != null)
				{
					return geoObjectRef.Geometry.Area();
				}
				return 0.0;
			}
		}

		/// <summary>
		/// Indexes the provider's Content by ObjectBusinessKindId on every call.
		/// ObjectBusinessKind, ObjectKind and LabelObjectKind each repeat this lookup.
		/// </summary>
		private ObjectBusinessKind GetObjectBusinessKind()
		{
			return base.Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[this.ObjectBusinessKindId];
		}

		public ObjectBusinessKind ObjectBusinessKind
		{
			get
			{
				return this.GetObjectBusinessKind();
			}
		}

		public Lanlavik.PV.Common.Map.ObjectKind ObjectKind
		{
			get
			{
				return this.GetObjectBusinessKind().ObjectKind;
			}
		}

		public string LabelObjectKind
		{
			get
			{
				return this.GetObjectBusinessKind().Name;
			}
		}

		public bool IsCancelableSelected { get; set; }

		/// <summary>
		/// Always reports false; assigned values are discarded.
		/// </summary>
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

		private LookupPlot GetPlot()
		{
			return base.Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(this.PlotId);
		}

		/// <summary>
		/// Resolves the plot first and then looks up the plot's FarmId, so reading Farm costs two
		/// provider lookups.
		/// </summary>
		private LookupFarm GetFarm()
		{
			return base.Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(this.GetPlot().FarmId);
		}

		public string Farm
		{
			get
			{
				return this.GetFarm().Name;
			}
		}

		public string Plot
		{
			get
			{
				return this.GetPlot().Name;
			}
		}
	}
}
