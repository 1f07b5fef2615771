using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	public class PlotZNTSpreadingSurfaceView : EntityViewBase<PlotZNTSpreadingSurface>
	{
		public static readonly ViewValueProperty<PlotZNTSpreadingSurfaceView, decimal?> ConvertedSpreadingSurfaceProperty = new ViewValueProperty<PlotZNTSpreadingSurfaceView, decimal?>(nameof(ConvertedSpreadingSurface));

		#region Membres de Plot

		[DependOn(nameof(SpreadingSurface))]
		[DependOn("PlotSurfaces.Surface")]
		public decimal ExcludedSurface
		{
			get
			{
				decimal result = 0;
				if (ParentView != null)
				{
					result = PlotSurfaces.Surface.GetValueOrDefault() - SpreadingSurface.GetValueOrDefault();
				}
				return result;
			}
		}

		#endregion

		public PlotZNTSpreadingSurfaceView()
		{
			ConvertedSpreadingSurfaceProperty.Changed += ConvertedSpreadingSurfaceProperty_Changed;
		}

		#region Membres de XView

		private void ConvertedSpreadingSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, decimal?> e)
		{
			if (e.EntityView != this) return;
			if (e.PropertyChangeTrigger == PropertyChangeTrigger.UserModification) IsManualModification = true;
			else IsManualModification = false;
		}

		#endregion

		static PlotZNTSpreadingSurfaceView()
		{
			SpreadingSurfaceProperty.MinValue = 0;
		}

		#region Membres de XPlot

		[DependOn(nameof(IsCalculated))]
		public string ExcludedSurfaceIconId
		{
			get
			{
				if (IsCalculated != true) return null;
				return "IconeSurfaceExclue";
			}
		}

		public PlotSurfacesView PlotSurfaces => (PlotSurfacesView)ParentView;

		[DependOn(nameof(ExcludedSurface))]
		[DependOn(nameof(IsCalculated))]
		[DependOn("PlotSurfaces.ZNTComputedWithSnas")]
		public string ExcludedSurfaceCalculatedLabel
		{
			get
			{
				if (IsCalculated == false) return string.Empty;

				var module = Module as IMapModule;
				var result = new StringBuilder(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ZntTotalExcludedArea"), UnitHelper.Format(ExcludedSurface, Decimal.One, module.SurfaceFormat, module.SurfaceLookupUnit.Symbol)));

				if (PlotSurfaces.ZNTComputedWithSnas.Value) result.Append("\r\n").Append(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SNADeducted"));

				return result.ToString();
			}
		}

		[DependOn(nameof(SpreadingSurface))]
		[DependOn("PlotSurfaces.ConvertedSurface")]
		public decimal? ConvertedExcludedSurface
		{
			get
			{
				var result = 0M;
				var plotSurfaces = PlotSurfaces;
				if (plotSurfaces != null)
				{
					result = plotSurfaces.ConvertedSurface.Value - ConvertedSpreadingSurface.Value;
				}
				return result;
			}
		}

		[DependOn(nameof(SpreadingSurface))]
		public decimal? ConvertedSpreadingSurface
		{
			get
			{
				return PlotSurfaces?.GetConvertedSurface(SpreadingSurface);
			}
			set
			{
				SetValue(ConvertedSpreadingSurfaceProperty, value);
				BeginEdit();
				SpreadingSurface = PlotSurfaces.GetDomainSurface(value);
			}
		}

		public void RefreshSpreadingSurface()
		{
			RaisePropertyChanged(nameof(SpreadingSurface));
		}

		public Boolean IsManualModification
		{
			get;
			set;
		}

		#endregion

		#region Membres de YPlot

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView> PlotZNTSpreadingSurfaceViewInstance = new EntityInstanceProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, Guid> ZNTKindIdProperty = new EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, Guid>("ZNTKindId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, string> NameProperty = new EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, string>("Name");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, decimal?> SpreadingSurfaceProperty = new EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, decimal?>("SpreadingSurface");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, bool?> IsCalculatedProperty = new EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, bool?>("IsCalculated");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, int?> OrderProperty = new EntityValueProperty<PlotZNTSpreadingSurface, PlotZNTSpreadingSurfaceView, int?>("Order");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ZNTKindId
		{
			get
			{
				return GetValue(ZNTKindIdProperty);
			}
			set
			{
				SetValue(ZNTKindIdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get
			{
				return GetValue(NameProperty);
			}
			set
			{
				SetValue(NameProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? SpreadingSurface
		{
			get
			{
				return GetValue(SpreadingSurfaceProperty);
			}
			set
			{
				SetValue(SpreadingSurfaceProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsCalculated
		{
			get
			{
				return GetValue(IsCalculatedProperty);
			}
			set
			{
				SetValue(IsCalculatedProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? Order
		{
			get
			{
				return GetValue(OrderProperty);
			}
			set
			{
				SetValue(OrderProperty, value);
			}
		}

		#endregion
	}
}
