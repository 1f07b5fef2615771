using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	/// <summary>
	///	PlotPtAnalysisView
	/// <para>Vue Parcelles > Parcelle > Analyse physico-chimique</para>
	/// </summary>
	public class PlotPtAnalysisView : Lanlavik.Windows.Data.EntityViewBase<PV.Common.Parcels.Plot.PlotPtAnalysis>
	{
		#region Methods

		/// <summary>
		/// Sets properties without editing the entity
		/// </summary>
		/// <param name="analysis">Plot analysis</param>
		public void SetPropertiesWithoutEdit(PlotPtAnalysis analysis)
		{
			base.SetValueWithoutEdit(LeafAnalysisIdProperty, analysis.LeafAnalysisId);
			base.SetValueWithoutEdit(IrrigationWaterAnalysisIdProperty, analysis.IrrigationWaterAnalysisId);
		}
		#endregion

		#region Properties

		#region Instance (PlotPtAnalysisViewInstance)

		/// <summary>
		/// Descripteur d'instance
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PV.Common.Parcels.Plot.PlotPtAnalysis, PlotPtAnalysisView> PlotPtAnalysisViewInstance = new EntityInstanceProperty<PV.Common.Parcels.Plot.PlotPtAnalysis, PlotPtAnalysisView>();

		#endregion

		#region LeafAnalysisId (LeafAnalysisId)

		/// <summary>
		/// Descripteur de propriété : Analyse de feuille
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PV.Common.Parcels.Plot.PlotPtAnalysis, PlotPtAnalysisView, System.Guid?> LeafAnalysisIdProperty = new EntityValueProperty<PV.Common.Parcels.Plot.PlotPtAnalysis, PlotPtAnalysisView, System.Guid?>("LeafAnalysisId");

		/// <summary>
		/// Analyse de feuille
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid? LeafAnalysisId
		{
			get { return this.GetValue(LeafAnalysisIdProperty); }
			set { this.SetValue(LeafAnalysisIdProperty, value); }
		}

		#endregion


		#region IrrigationWaterAnalysisId (IrrigationWaterAnalysisId)

		/// <summary>
		/// Descripteur de propriété : Analyse d'eau d'irrigation
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PV.Common.Parcels.Plot.PlotPtAnalysis, PlotPtAnalysisView, System.Guid?> IrrigationWaterAnalysisIdProperty = new EntityValueProperty<PV.Common.Parcels.Plot.PlotPtAnalysis, PlotPtAnalysisView, System.Guid?>("IrrigationWaterAnalysisId");

		/// <summary>
		/// Analyse d'eau d'irrigation
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid? IrrigationWaterAnalysisId
		{
			get { return this.GetValue(IrrigationWaterAnalysisIdProperty); }
			set { this.SetValue(IrrigationWaterAnalysisIdProperty, value); }
		}

		#endregion

		#endregion
	}
}
