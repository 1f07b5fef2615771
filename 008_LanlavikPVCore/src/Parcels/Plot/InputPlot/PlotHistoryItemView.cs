using System.CodeDom.Compiler;
using System;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit;
using System.Globalization;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	public class PlotHistoryItemView : EntityViewBase<Common.Parcels.Plot.PlotHistoryItem>
	{
		#region Properties

		private int _decimalNumber = 2;
		private LookupUnit _domainPlotUnit;
		private LookupUnit _lookupUnit;
		private LookupUnitDataProvider _lookupUnitDataProvider;
		private string _surfaceFormat;

		private LookupUnit DomainPlotUnit
		{
			get
			{
				if (_domainPlotUnit is not null)
				{
					return _domainPlotUnit;
				}

				InitializeDomainPlotUnit();

				return _domainPlotUnit;
			}
		}

		private int DecimalNumber
		{
			get
			{
				if (_domainPlotUnit is not null)
				{
					return _decimalNumber;
				}

				InitializeDomainPlotUnit();

				return _decimalNumber;
			}
		}

		[DependOn(nameof(PlotSurfaceUnitId))]
		private LookupUnit PlotSurfaceLookupUnit
		{
			get
			{
				if (_lookupUnit is null || !_lookupUnit.Id.Equals(PlotSurfaceUnitId))
				{
					_lookupUnit = LookupUnitDataProvider.GetEntity(PlotSurfaceUnitId);
				}

				return _lookupUnit;
			}
		}

		private LookupUnitDataProvider LookupUnitDataProvider
		{
			get
			{
				if (_lookupUnitDataProvider is null)
				{
					_lookupUnitDataProvider = Module.InstanceFor(LookupUnitDataProvider.ApplicationDescription);
				}

				return _lookupUnitDataProvider;
			}
		}

		[DependOn(nameof(PVPlotKind))]
		public string LongPVPlotKindLabel
		{
			get { return PlotRule.GetLongPVPlotKindLabel(PVPlotKind); }
		}

		[DependOn(nameof(PVPlotKind))]
		public string PVPlotKindImageId
		{
			get
			{
				switch (PVPlotKind)
				{
					case PVPlotKinds.Secondary:
						return "IconeParcelleSecondaire";
					case PVPlotKinds.Precedent:
						return "IconeParcellePrecedente";
					case PVPlotKinds.Next:
						return "IconeParcelleSuivante";
					default:
						return "IconeParcellePrincipale";
				}
			}
		}

		public string SurfaceFormat
		{
			get
			{
				if (_surfaceFormat is null)
				{
					InitializeSurfaceFormat();
				}

				return _surfaceFormat;
			}
		}

		#endregion

		#region OverrideRight

		private void InitializeSurfaceFormat()
		{
			var format = "";

			if (DomainPlotUnit is not null)
			{
				format = "#######0";

				for (var i = 0; i < DecimalNumber; i++)
				{
					if (i == 0)
					{
						format = string.Format(CultureInfo.CurrentCulture, "{0}{1}", format, ".0");
					}
					else
					{
						format = string.Format(CultureInfo.CurrentCulture, "{0}{1}", format, "0");
					}
				}
			}

			_surfaceFormat = format;
		}

		public RightType MasterMainCropPlotsOverrideRightType
		{
			get
			{
				if (PVPlotKind == PVPlotKinds.Main)
				{
					return RightType.Write;
				}

				return RightType.Hidden;
			}
		}

		#endregion

		#region ...

		[DependOn(nameof(RealizedYieldUnitId))]
		public string RealizedYieldUnitSymbol
		{
			get
			{
				if (!RealizedYieldUnitId.HasValue)
				{
					return null;
				}

				return PlotHistoryItemRule.GetRealizedYieldUnitToPlotSurfaceSymbol(
					LookupUnitDataProvider.GetEntity(RealizedYieldUnitId.Value),
					PlotSurfaceLookupUnit
				);
			}
		}

		[DependOn(nameof(Surface))]
		[DependOn(nameof(PlotSurfaceUnitId))]
		public decimal? ConvertedSurface => PlotRule.ConvertPlotSurface(Surface, DomainPlotUnit, PlotSurfaceLookupUnit);

		#endregion

		private void InitializeDomainPlotUnit()
		{
			var unitSettings = SettingsManager.GetSettings<UnitSettings>();

			if (unitSettings is null)
			{
				return;
			}

			var plotSurfaceUnitPlotKindParameter = ParcelRule.GetPlotKindSurfaceUnit(
				unitSettings,
				PlotKindSurfaceUnitType.Domain
			);

			if (plotSurfaceUnitPlotKindParameter is null)
			{
				return;
			}

			_decimalNumber = plotSurfaceUnitPlotKindParameter.DecimalNumber;
			_domainPlotUnit = LookupUnitDataProvider.GetEntity(plotSurfaceUnitPlotKindParameter.UnitId);
		}

		#region Generated

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? YearCode
		{
			get { return GetValue<int?>(YearCodeProperty); }
			set { SetValue<int?>(YearCodeProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid PlotId
		{
			get { return GetValue<Guid>(PlotIdProperty); }
			set { SetValue<Guid>(PlotIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string PlotName
		{
			get { return GetValue<string>(PlotNameProperty); }
			set { SetValue<string>(PlotNameProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CropName
		{
			get { return GetValue<string>(CropNameProperty); }
			set { SetValue<string>(CropNameProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? CropId
		{
			get { return GetValue<Guid?>(CropIdProperty); }
			set { SetValue<Guid?>(CropIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PVPlotKinds PVPlotKind
		{
			get { return GetValue<PVPlotKinds>(PVPlotKindProperty); }
			set { SetValue<PVPlotKinds>(PVPlotKindProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? Surface
		{
			get { return GetValue<decimal?>(SurfaceProperty); }
			set { SetValue<decimal?>(SurfaceProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsLastForYear
		{
			get { return GetValue<bool?>(IsLastForYearProperty); }
			set { SetValue<bool?>(IsLastForYearProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? RealizedYield
		{
			get { return GetValue<decimal?>(RealizedYieldProperty); }
			set { SetValue<decimal?>(RealizedYieldProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? RealizedYieldUnitId
		{
			get { return GetValue<Guid?>(RealizedYieldUnitIdProperty); }
			set { SetValue<Guid?>(RealizedYieldUnitIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid PlotSurfaceUnitId
		{
			get { return GetValue<Guid>(PlotSurfaceUnitIdProperty); }
			set { SetValue<Guid>(PlotSurfaceUnitIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView> PlotHistoryItemViewInstance =
			new EntityInstanceProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, int?> YearCodeProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, int?>("YearCode");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, Guid> PlotIdProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, Guid>("PlotId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, string> PlotNameProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, string>("PlotName");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, string> CropNameProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, string>("CropName");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, Guid?> CropIdProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, Guid?>("CropId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, PVPlotKinds> PVPlotKindProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, PVPlotKinds>("PVPlotKind");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, decimal?> SurfaceProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, decimal?>("Surface");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, bool?> IsLastForYearProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, bool?>("IsLastForYear");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, decimal?> RealizedYieldProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, decimal?>("RealizedYield");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, Guid?> RealizedYieldUnitIdProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, Guid?>("RealizedYieldUnitId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, Guid> PlotSurfaceUnitIdProperty =
			new EntityValueProperty<Common.Parcels.Plot.PlotHistoryItem, PlotHistoryItemView, Guid>("PlotSurfaceUnitId");

		#endregion
	}
}
