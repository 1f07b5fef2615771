/*
 * Wraps one ExcludedSPAreaUi entity as a map object view tied to a spreading unit. Stored fields
 * go through the base GetValue/SetValue, keyed by the static descriptors. Length, Area and
 * SurfaceForLegend are computed from the geometry that an InputExcludedSPAreaModule returns for
 * its current sheet and this MapObjectId. SpreadingUnit, FarmName, TitleImage and LabelObjectKind
 * are fetched from data providers on every read. Both measure setters throw.
 */
using System;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.IC.Core;
using Lanlavik.PV.Core.Map.Spreading.SpeCalculated;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class ExcludedSPAreaUiView : EntityViewBase<ExcludedSPAreaUi>, IMapObjectView
	{
		public Guid Id
		{
			get
			{
				return base.GetValue<Guid>(ExcludedSPAreaUiView.IdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedSPAreaUiView.IdProperty, value);
			}
		}

		/// <summary>
		/// FarmName does not read this value; it comes from the spreading unit instead.
		/// </summary>
		public Guid FarmId
		{
			get
			{
				return base.GetValue<Guid>(ExcludedSPAreaUiView.FarmIdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedSPAreaUiView.FarmIdProperty, value);
			}
		}

		public Guid MapObjectId
		{
			get
			{
				return base.GetValue<Guid>(ExcludedSPAreaUiView.MapObjectIdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedSPAreaUiView.MapObjectIdProperty, value);
			}
		}

		public Guid ObjectBusinessKindId
		{
			get
			{
				return base.GetValue<Guid>(ExcludedSPAreaUiView.ObjectBusinessKindIdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedSPAreaUiView.ObjectBusinessKindIdProperty, value);
			}
		}

		public Guid SPEKindId
		{
			get
			{
				return base.GetValue<Guid>(ExcludedSPAreaUiView.SPEKindIdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedSPAreaUiView.SPEKindIdProperty, value);
			}
		}

		public Guid SpreadingUnitId
		{
			get
			{
				return base.GetValue<Guid>(ExcludedSPAreaUiView.SpreadingUnitIdProperty);
			}
			set
			{
				base.SetValue<Guid>(ExcludedSPAreaUiView.SpreadingUnitIdProperty, value);
			}
		}

		public ListView<SpeCalculatedCauseView> Causes
		{
			get
			{
				return base.GetValue<ListView<SpeCalculatedCauseView>>(ExcludedSPAreaUiView.CausesProperty);
			}
		}

		public bool? MapEditer
		{
			get
			{
				return base.GetValue<bool?>(ExcludedSPAreaUiView.MapEditerProperty);
			}
			set
			{
				base.SetValue<bool?>(ExcludedSPAreaUiView.MapEditerProperty, value);
			}
		}

		/// <summary>
		/// Each descriptor holds the field name given to it and is the key the accessors above pass
		/// to GetValue and SetValue. Causes has no setter, so its list view is only read.
		/// </summary>
		public static readonly EntityInstanceProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView> ExcludedSPAreaUiViewInstance = new EntityInstanceProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView>();

		public static readonly EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid> IdProperty = new EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid>("Id");

		public static readonly EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid> FarmIdProperty = new EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid>("FarmId");

		public static readonly EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid> MapObjectIdProperty = new EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid>("MapObjectId");

		public static readonly EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid>("ObjectBusinessKindId");

		public static readonly EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid> SPEKindIdProperty = new EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid>("SPEKindId");

		public static readonly EntityListProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, SpeCalculatedCause, SpeCalculatedCauseView> CausesProperty = new EntityListProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, SpeCalculatedCause, SpeCalculatedCauseView>("Causes");

		public static readonly EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid> SpreadingUnitIdProperty = new EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, Guid>("SpreadingUnitId");

		public static readonly EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, bool?> MapEditerProperty = new EntityValueProperty<ExcludedSPAreaUi, ExcludedSPAreaUiView, bool?>("MapEditer");

		/// <summary>
		/// New views start visible in the master list.
		/// </summary>
		public ExcludedSPAreaUiView()
		{
			this.IsVisibleInMaster = true;
		}

		public bool IsCancelableSelected { get; set; }

		/// <summary>
		/// Always false; any assigned value is discarded.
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

		public bool IsVisibleInMaster { get; set; }

		public string LabelObjectKind
		{
			get
			{
				return this.GetObjectBusinessKind().Name;
			}
		}

		/// <summary>
		/// Indexes the provider's Content by ObjectBusinessKindId on each call. LabelObjectKind,
		/// ObjectBusinessKind and StatusBarLabel all go through it, so each read repeats the
		/// lookup.
		/// </summary>
		private ObjectBusinessKind GetObjectBusinessKind()
		{
			return base.Module.InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[this.ObjectBusinessKindId];
		}

		public decimal Length
		{
			get
			{
				return (decimal)this.LengthD;
			}
		}

		/// <summary>
		/// Accesses MapObjectId on the entity itself, bypassing the MapObjectIdProperty descriptor
		/// used by MapObjectId.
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

		public ObjectBusinessKind ObjectBusinessKind
		{
			get
			{
				return this.GetObjectBusinessKind();
			}
		}

		public string StatusBarLabel
		{
			get
			{
				return this.LabelObjectKind;
			}
		}

		/// <summary>
		/// Area divided by the surface unit's conversion: 50000 over 10000 gives 5. Returns zero
		/// when there is no unit or its conversion is zero, which avoids a decimal
		/// DivideByZeroException.
		/// </summary>
		public decimal SurfaceForLegend
		{
			get
			{
				InputExcludedSPAreaModule inputExcludedSPAreaModule = (InputExcludedSPAreaModule)base.Module;
				if (inputExcludedSPAreaModule.SurfaceLookupUnit != null && inputExcludedSPAreaModule.SurfaceLookupUnit.Conversion != decimal.Zero)
				{
					return this.Area / inputExcludedSPAreaModule.SurfaceLookupUnit.Conversion;
				}
				return decimal.Zero;
			}
		}

		public string SpreadingUnit
		{
			get
			{
				return this.GetSpreadingUnit().Name;
			}
		}

		/// <summary>
		/// Looked up by SpreadingUnitId on each call. SpreadingUnit, TitleImage and FarmName all
		/// depend on it.
		/// </summary>
		private Lanlavik.PV.Common.Map.Spreading.LookupSpreadingUnit GetSpreadingUnit()
		{
			return base.Module.InstanceFor<LookupSpreadingUnitDataProvider>(LookupSpreadingUnitDataProvider.Description).GetEntity(this.SpreadingUnitId);
		}

		public decimal Area
		{
			get
			{
				return (decimal)this.AreaD;
			}
		}

		/// <summary>
		/// Returns 0 when no geometry exists for the current sheet and MapObjectId. Length casts
		/// this value to decimal, which throws OverflowException for NaN or out-of-range values.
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

		/// <summary>
		/// Module must be an InputExcludedSPAreaModule, or the cast throws InvalidCastException.
		/// The result depends on both the module's current SheetId and this MapObjectId.
		/// </summary>
		private GeoObject GetGeoObjectRef()
		{
			InputExcludedSPAreaModule inputExcludedSPAreaModule = (InputExcludedSPAreaModule)base.Module;
			return inputExcludedSPAreaModule.ToolManager.IO.GetGeometryRef(inputExcludedSPAreaModule.MapCategorySheetView.SheetId, this.MapObjectId);
		}

		/// <summary>
		/// Same fallback as LengthD: with no geometry the area reads as zero, so SurfaceForLegend
		/// also shows zero.
		/// </summary>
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

		public string TitleImage
		{
			get
			{
				return this.SpreadingUnit;
			}
		}

		public string FarmName
		{
			get
			{
				return this.GetSpreadingUnit().FarmName;
			}
		}

		/// <summary>
		/// Length and surface are not editable through this view; both setters always throw
		/// NotSupportedException.
		/// </summary>
		public void SetLength(double? length, UpdateInputMode updateMode)
		{
			throw new NotSupportedException();
		}

		public void SetSurface(double? surface, UpdateInputMode updateMode)
		{
			throw new NotSupportedException();
		}
	}
}
