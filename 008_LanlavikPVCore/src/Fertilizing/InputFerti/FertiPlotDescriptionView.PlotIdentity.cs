using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using System;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
	/// <summary>
	/// FertiPlotDescriptionView
	/// </summary> 
	public partial class FertiPlotDescriptionView : EntityViewBase<FertiPlotDescription>{ 
		/// <summary>
		/// Renvoie ou définit PvPlotKind.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Parcels.Plot.PVPlotKinds PVPlotKind
		{
			get { return base.GetValue(PVPlotKindProperty); }
			set { base.SetValue(PVPlotKindProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit MainPlotId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid MainPlotId
		{
			get { return base.GetValue(MainPlotIdProperty); }
			set { base.SetValue(MainPlotIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit Surface.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Decimal> Surface
		{
			get { return base.GetValue(SurfaceProperty); }
			set { base.SetValue(SurfaceProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit IsletId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> IsletId
		{
			get { return base.GetValue(IsletIdProperty); }
			set { base.SetValue(IsletIdProperty, value); }
		}
		
		/// <summary>
		/// Renvoie ou définit IsSensitiveArea.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Boolean> IsSensitiveArea
		{
			get { return base.GetValue(IsSensitiveAreaProperty); }
			set { base.SetValue(IsSensitiveAreaProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit UnknownMethodCause.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Fertilizing.UnknownMethodCause UnknownMethodCause
		{
			get { return base.GetValue(UnknownMethodCauseProperty); }
			set { base.SetValue(UnknownMethodCauseProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit CityId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.String CityId
		{
			get { return base.GetValue(CityIdProperty); }
			set { base.SetValue(CityIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit Comment.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.String Comment
		{
			get { return base.GetValue(CommentProperty); }
			set { base.SetValue(CommentProperty, value); }
		}
		
		/// <summary>
		/// Renvoie ou définit OldSoilKindId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> OldSoilKindId
		{
			get { return base.GetValue(OldSoilKindIdProperty); }
			set { base.SetValue(OldSoilKindIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit OldCropId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> OldCropId
		{
			get { return base.GetValue(OldCropIdProperty); }
			set { base.SetValue(OldCropIdProperty, value); }
		}
		
		/// <summary>
		/// Renvoie ou définit OldCropCode.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.String OldCropCode
		{
			get { return base.GetValue(OldCropCodeProperty); }
			set { base.SetValue(OldCropCodeProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit ResiduAnalysisDatas.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<ResiduAnalysisDataView> ResiduAnalysisDatas
		{
			get { return base.GetValue(ResiduAnalysisDatasProperty); }
		}
		
		/// <summary>
		/// Renvoie ou définit PlotSupportId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid PlotSupportId
		{
			get { return base.GetValue(PlotSupportIdProperty); }
			set { base.SetValue(PlotSupportIdProperty, value); }
		}
		
		/// <summary>
		/// Renvoie ou définit HarvestYearCode.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int32> HarvestYearCode
		{
			get { return base.GetValue(HarvestYearCodeProperty); }
			set { base.SetValue(HarvestYearCodeProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit PenultimatePlotId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> PenultimatePlotId
		{
			get { return base.GetValue(PenultimatePlotIdProperty); }
			set { base.SetValue(PenultimatePlotIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit HealthStatusId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid HealthStatusId
		{
			get { return base.GetValue(HealthStatusIdProperty); }
			set { base.SetValue(HealthStatusIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit SoilStructureId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid SoilStructureId
		{
			get { return base.GetValue(SoilStructureIdProperty); }
			set { base.SetValue(SoilStructureIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit WaterloggingId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid WaterloggingId
		{
			get { return base.GetValue(WaterloggingIdProperty); }
			set { base.SetValue(WaterloggingIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit MeadowFarmingModes.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<MeadowFarmingModeView> MeadowFarmingModes
		{
			get { return base.GetValue(MeadowFarmingModesProperty); }
		}
		
		/// <summary>
		/// Renvoie ou définit IsFrostRivenPulseCropAssociated.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int16> IsFrostRivenPulseCropAssociated
		{
			get { return base.GetValue(IsFrostRivenPulseCropAssociatedProperty); }
			set { base.SetValue(IsFrostRivenPulseCropAssociatedProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit P2O5SoilContentUnitId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> P2O5SoilContentUnitId
		{
			get { return base.GetValue(P2O5SoilContentUnitIdProperty); }
			set { base.SetValue(P2O5SoilContentUnitIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit LinNBalanceStartNAbsKind.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Fertilizing.FertiDataSourceKind LinNBalanceStartNAbsKind
		{
			get { return base.GetValue(LinNBalanceStartNAbsKindProperty); }
			set { base.SetValue(LinNBalanceStartNAbsKindProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit ResiduesId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int32> ResiduesId
		{
			get { return base.GetValue(ResiduesIdProperty); }
			set { base.SetValue(ResiduesIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit PastureAgeGpId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> PastureAgeGpId
		{
			get { return base.GetValue(PastureAgeGpIdProperty); }
			set { base.SetValue(PastureAgeGpIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit LammasShootStopGpId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> LammasShootStopGpId
		{
			get { return base.GetValue(LammasShootStopGpIdProperty); }
			set { base.SetValue(LammasShootStopGpIdProperty, value); }
		}

        /// <summary>
        /// Renvoie ou définit CerealsNBalanceStartNAbsKind.
        /// </summary> 
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Fertilizing.FertiDataSourceKind CerealsNBalanceStartNAbsKind
		{
			get { return base.GetValue(CerealsNBalanceStartNAbsKindProperty); }
			set { base.SetValue(CerealsNBalanceStartNAbsKindProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit CanolaNBalanceStartNAbsKind.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Fertilizing.FertiDataSourceKind CanolaNBalanceStartNAbsKind
		{
			get { return base.GetValue(CanolaNBalanceStartNAbsKindProperty); }
			set { base.SetValue(CanolaNBalanceStartNAbsKindProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit PlotId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid PlotId
		{
			get { return base.GetValue(PlotIdProperty); }
			set { base.SetValue(PlotIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit PreviousPlotId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> PreviousPlotId
		{
			get { return base.GetValue(PreviousPlotIdProperty); }
			set { base.SetValue(PreviousPlotIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit CropId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> CropId
		{
			get { return base.GetValue(CropIdProperty); }
			set { base.SetValue(CropIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit PlotCropId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> PlotCropId
		{
			get { return base.GetValue(PlotCropIdProperty); }
			set { base.SetValue(PlotCropIdProperty, value); }
		}
		
		/// <summary>
		/// Renvoie ou définit CropName.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.String CropName
		{
			get { return base.GetValue(CropNameProperty); }
			set { base.SetValue(CropNameProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit NextUndersownCropId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> NextUndersownCropId
		{
			get { return base.GetValue(NextUndersownCropIdProperty); }
			set { base.SetValue(NextUndersownCropIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit FarmId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid FarmId
		{
			get { return base.GetValue(FarmIdProperty); }
			set { base.SetValue(FarmIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit HarvestYearId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid HarvestYearId
		{
			get { return base.GetValue(HarvestYearIdProperty); }
			set { base.SetValue(HarvestYearIdProperty, value); }
		}
		
		/// <summary>
		/// Renvoie ou définit SoilAnalysisDataSourceKind.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Fertilizing.FertiDataSourceKind SoilAnalysisDataSourceKind
		{
			get { return base.GetValue(SoilAnalysisDataSourceKindProperty); }
			set { base.SetValue(SoilAnalysisDataSourceKindProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit SoilAnalysisDate.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.DateTime> SoilAnalysisDate
		{
			get { return base.GetValue(SoilAnalysisDateProperty); }
			set { base.SetValue(SoilAnalysisDateProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit NBalanceStartDevelopmentId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int32> NBalanceStartDevelopmentId
		{
			get { return base.GetValue(NBalanceStartDevelopmentIdProperty); }
			set { base.SetValue(NBalanceStartDevelopmentIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit PreviousPastureAgeGpId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> PreviousPastureAgeGpId
		{
			get { return base.GetValue(PreviousPastureAgeGpIdProperty); }
			set { base.SetValue(PreviousPastureAgeGpIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit GBRETPreviousPastureAgeId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> GBRETPreviousPastureAgeId
		{
			get { return base.GetValue(GBRETPreviousPastureAgeIdProperty); }
			set { base.SetValue(GBRETPreviousPastureAgeIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit GBRETPenultimatePastureAgeId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> GBRETPenultimatePastureAgeId
		{
			get { return base.GetValue(GBRETPenultimatePastureAgeIdProperty); }
			set { base.SetValue(GBRETPenultimatePastureAgeIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit YieldUnitId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> YieldUnitId
		{
			get { return base.GetValue(YieldUnitIdProperty); }
			set { base.SetValue(YieldUnitIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit DestructionModeId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int32> DestructionModeId
		{
			get { return base.GetValue(DestructionModeIdProperty); }
			set { base.SetValue(DestructionModeIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit SoilAnalysisId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> SoilAnalysisId
		{
			get { return base.GetValue(SoilAnalysisIdProperty); }
			set { base.SetValue(SoilAnalysisIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit PenultimatePastureAgeGpId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> PenultimatePastureAgeGpId
		{
			get { return base.GetValue(PenultimatePastureAgeGpIdProperty); }
			set { base.SetValue(PenultimatePastureAgeGpIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit PreviousYieldUnitId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> PreviousYieldUnitId
		{
			get { return base.GetValue(PreviousYieldUnitIdProperty); }
			set { base.SetValue(PreviousYieldUnitIdProperty, value); }
		}

		/// <summary>
		/// Renvoie ou définit PenultimateYieldUnitId.
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> PenultimateYieldUnitId
		{
			get { return base.GetValue(PenultimateYieldUnitIdProperty); }
			set { base.SetValue(PenultimateYieldUnitIdProperty, value); }
		}
	}
}
