using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	public class PlotCadastralPlotView : EntityViewBase<PlotCadastralPlot>
	{
		[DependOn("CadastralPlot.Id")]
		public RightType WorkedAreaOverrideRightType
		{
			get
			{
				if (CadastralPlot.Id.IsNullOrEmpty())
					return RightType.Read;
				else
					return RightType.Write;
			}
		}

		#region Membres de YPlot

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PlotCadastralPlot, PlotCadastralPlotView> PlotCadastralPlotViewInstance = new EntityInstanceProperty<PlotCadastralPlot, PlotCadastralPlotView>();

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotCadastralPlot, PlotCadastralPlotView, Guid> KeyProperty = new EntityValueProperty<PlotCadastralPlot, PlotCadastralPlotView, Guid>("Key");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<PlotCadastralPlot, PlotCadastralPlotView, Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot.CadastralPlotView> CadastralPlotProperty = new EntityReferenceProperty<PlotCadastralPlot, PlotCadastralPlotView, Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot.CadastralPlotView>("CadastralPlot");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotCadastralPlot, PlotCadastralPlotView, decimal?> WorkedAreaProperty = new EntityValueProperty<PlotCadastralPlot, PlotCadastralPlotView, decimal?>("WorkedArea");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotCadastralPlot, PlotCadastralPlotView, DateTime?> DGCCropBeginDateProperty = new EntityValueProperty<PlotCadastralPlot, PlotCadastralPlotView, DateTime?>("DGCCropBeginDate");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PlotCadastralPlot, PlotCadastralPlotView, string> IdentificadorCultivoProperty = new EntityValueProperty<PlotCadastralPlot, PlotCadastralPlotView, string>("IdentificadorCultivo");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Key
		{
			get
			{
				return GetValue(KeyProperty);
			}
			set
			{
				SetValue(KeyProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public CadastralPlotView CadastralPlot
		{
			get
			{
				return GetValue(CadastralPlotProperty);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? WorkedArea
		{
			get
			{
				return GetValue(WorkedAreaProperty);
			}
			set
			{
				SetValue(WorkedAreaProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? DGCCropBeginDate
		{
			get
			{
				return GetValue(DGCCropBeginDateProperty);
			}
			set
			{
				SetValue(DGCCropBeginDateProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string IdentificadorCultivo
		{
			get
			{
				return GetValue(IdentificadorCultivoProperty);
			}
			set
			{
				SetValue(IdentificadorCultivoProperty, value);
			}
		}

		#endregion
	}
}
