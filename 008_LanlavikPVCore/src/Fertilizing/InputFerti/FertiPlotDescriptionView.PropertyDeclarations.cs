using System;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Rules;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    /// <summary>
    /// Vue sur entité FertiPlotDescription.
    /// </summary>
    public partial class FertiPlotDescriptionView : EntityViewBase<FertiPlotDescription>
    {
#pragma warning restore 419
        #region Managed properties

        /// <summary>
        /// Gets a managed property on <see cref="T:Lanlavik.PV.Common.Parcels.Plot.PVPlotKinds"/>
        /// </summary>
        public static readonly ViewValueProperty<FertiPlotDescription, FertiPlotDescriptionView, PVPlotKinds> PlotKindCropChangedProperty = new ViewValueProperty<FertiPlotDescription, FertiPlotDescriptionView, PVPlotKinds>("PlotKindCropChanged");
        /// <summary>
        /// Gets a managed property on <see cref="T:System.Boolean"/>
        /// </summary>
        public static readonly ViewValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool> 
            IsComputeNeededProperty = new ViewValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool>("IsComputeNeeded");


        #endregion
        #region Entity properties
		#pragma warning disable 419

        ///<summary>
        /// Gets a property on <see cref="T:Lanlavik.PV.Common.Fertilizing.FertiPlotDescription" />,
        /// representing the entity instance.
        ///</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiPlotDescription, FertiPlotDescriptionView> FertiPlotDescriptionViewInstance = new EntityInstanceProperty<FertiPlotDescription, FertiPlotDescriptionView>();

/// <summary>
/// Gets the EntityValueProperty information on the Name property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string> NameProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string>("Name");

/// <summary>
/// Gets the EntityValueProperty information on the PVPlotKind property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, PVPlotKinds> PVPlotKindProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, PVPlotKinds>("PVPlotKind");

/// <summary>
/// Gets the EntityValueProperty information on the MainPlotId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> MainPlotIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("MainPlotId");

/// <summary>
/// Gets the EntityValueProperty information on the Surface property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> SurfaceProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("Surface");

/// <summary>
/// Gets the EntityValueProperty information on the IsletId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> IsletIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("IsletId");

/// <summary>
/// Gets the EntityValueProperty information on the IsSensitiveArea property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?> IsSensitiveAreaProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?>("IsSensitiveArea");

/// <summary>
/// Gets the EntityValueProperty information on the UnknownMethodCause property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, UnknownMethodCause> UnknownMethodCauseProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, UnknownMethodCause>("UnknownMethodCause");

/// <summary>
/// Gets the EntityValueProperty information on the CityId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string> CityIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string>("CityId");

/// <summary>
/// Gets the EntityValueProperty information on the Comment property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string> CommentProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string>("Comment");

/// <summary>
/// Gets the EntityValueProperty information on the OldSoilKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> OldSoilKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("OldSoilKindId");

/// <summary>
/// Gets the EntityValueProperty information on the OldCropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> OldCropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("OldCropId");

/// <summary>
/// Gets the EntityValueProperty information on the OldCropCode property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string> OldCropCodeProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string>("OldCropCode");

/// <summary>
/// Gets the EntityListProperty information on the ResiduAnalysisDatas property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityListProperty<FertiPlotDescription, FertiPlotDescriptionView, ResiduAnalysisData, ResiduAnalysisDataView> ResiduAnalysisDatasProperty = new EntityListProperty<FertiPlotDescription, FertiPlotDescriptionView, ResiduAnalysisData, ResiduAnalysisDataView>("ResiduAnalysisDatas");

/// <summary>
/// Gets the EntityValueProperty information on the PlotSupportId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> PlotSupportIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("PlotSupportId");

/// <summary>
/// Gets the EntityValueProperty information on the HarvestYearCode property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> HarvestYearCodeProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("HarvestYearCode");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimatePlotId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PenultimatePlotIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PenultimatePlotId");

/// <summary>
/// Gets the EntityValueProperty information on the HealthStatusId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> HealthStatusIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("HealthStatusId");

/// <summary>
/// Gets the EntityValueProperty information on the SoilStructureId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> SoilStructureIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("SoilStructureId");

/// <summary>
/// Gets the EntityValueProperty information on the WaterloggingId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> WaterloggingIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("WaterloggingId");

/// <summary>
/// Gets the EntityListProperty information on the MeadowFarmingModes property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityListProperty<FertiPlotDescription, FertiPlotDescriptionView, MeadowFarmingMode, MeadowFarmingModeView> MeadowFarmingModesProperty = new EntityListProperty<FertiPlotDescription, FertiPlotDescriptionView, MeadowFarmingMode, MeadowFarmingModeView>("MeadowFarmingModes");

/// <summary>
/// Gets the EntityValueProperty information on the IsFrostRivenPulseCropAssociated property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?> IsFrostRivenPulseCropAssociatedProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?>("IsFrostRivenPulseCropAssociated");

/// <summary>
/// Gets the EntityValueProperty information on the P2O5SoilContentUnitId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> P2O5SoilContentUnitIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("P2O5SoilContentUnitId");

/// <summary>
/// Gets the EntityValueProperty information on the LinNBalanceStartNAbsKind property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind> LinNBalanceStartNAbsKindProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind>("LinNBalanceStartNAbsKind");

/// <summary>
/// Gets the EntityValueProperty information on the ResiduesId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> ResiduesIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("ResiduesId");

/// <summary>
/// Gets the EntityValueProperty information on the PastureAgeGpId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PastureAgeGpIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PastureAgeGpId");

/// <summary>
/// Gets the EntityValueProperty information on the LammasShootStopGpId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> LammasShootStopGpIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("LammasShootStopGpId");

/// <summary>
/// Gets the EntityValueProperty information on the CerealsNBalanceStartNAbsKind property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind> CerealsNBalanceStartNAbsKindProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind>("CerealsNBalanceStartNAbsKind");

/// <summary>
/// Gets the EntityValueProperty information on the CanolaNBalanceStartNAbsKind property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind> CanolaNBalanceStartNAbsKindProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind>("CanolaNBalanceStartNAbsKind");

/// <summary>
/// Gets the EntityValueProperty information on the PlotId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> PlotIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("PlotId");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousPlotId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousPlotIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousPlotId");

/// <summary>
/// Gets the EntityValueProperty information on the CropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> CropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("CropId");

/// <summary>
/// Gets the EntityValueProperty information on the PlotCropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PlotCropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PlotCropId");

/// <summary>
/// Gets the EntityValueProperty information on the CropName property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string> CropNameProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string>("CropName");

/// <summary>
/// Gets the EntityValueProperty information on the NextUndersownCropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> NextUndersownCropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("NextUndersownCropId");

/// <summary>
/// Gets the EntityValueProperty information on the FarmId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> FarmIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("FarmId");

/// <summary>
/// Gets the EntityValueProperty information on the HarvestYearId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> HarvestYearIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("HarvestYearId");

/// <summary>
/// Gets the EntityValueProperty information on the SoilAnalysisDataSourceKind property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind> SoilAnalysisDataSourceKindProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind>("SoilAnalysisDataSourceKind");

/// <summary>
/// Gets the EntityValueProperty information on the SoilAnalysisDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> SoilAnalysisDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("SoilAnalysisDate");

/// <summary>
/// Gets the EntityValueProperty information on the NBalanceStartDevelopmentId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> NBalanceStartDevelopmentIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("NBalanceStartDevelopmentId");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousPastureAgeGpId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousPastureAgeGpIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousPastureAgeGpId");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETPreviousPastureAgeId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETPreviousPastureAgeIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETPreviousPastureAgeId");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETPenultimatePastureAgeId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETPenultimatePastureAgeIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETPenultimatePastureAgeId");

/// <summary>
/// Gets the EntityValueProperty information on the YieldUnitId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> YieldUnitIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("YieldUnitId");

/// <summary>
/// Gets the EntityValueProperty information on the DestructionModeId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> DestructionModeIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("DestructionModeId");

/// <summary>
/// Gets the EntityValueProperty information on the SoilAnalysisId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> SoilAnalysisIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("SoilAnalysisId");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimatePastureAgeGpId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PenultimatePastureAgeGpIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PenultimatePastureAgeGpId");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousYieldUnitId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousYieldUnitIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousYieldUnitId");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateYieldUnitId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PenultimateYieldUnitIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PenultimateYieldUnitId");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateResiduesId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> PenultimateResiduesIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("PenultimateResiduesId");

/// <summary>
/// Gets the EntityValueProperty information on the SoilKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> SoilKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("SoilKindId");

/// <summary>
/// Gets the EntityValueProperty information on the RemainsDataSourceKind property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind> RemainsDataSourceKindProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind>("RemainsDataSourceKind");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousCropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousCropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousCropId");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateCropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PenultimateCropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PenultimateCropId");

/// <summary>
/// Gets the EntityValueProperty information on the UndersownCropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> UndersownCropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("UndersownCropId");

/// <summary>
/// Gets the EntityValueProperty information on the SoilDepth property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> SoilDepthProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("SoilDepth");

/// <summary>
/// Gets the EntityValueProperty information on the LittleStoneContent property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> LittleStoneContentProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("LittleStoneContent");

/// <summary>
/// Gets the EntityValueProperty information on the IsIrrigated property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?> IsIrrigatedProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?>("IsIrrigated");

/// <summary>
/// Gets the EntityValueProperty information on the IrrigationQuantity property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> IrrigationQuantityProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("IrrigationQuantity");

/// <summary>
/// Gets the EntityValueProperty information on the IrrigationConcentrationNO3 property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> IrrigationConcentrationNO3Property = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("IrrigationConcentrationNO3");

/// <summary>
/// Gets the EntityValueProperty information on the IrrigationConcentrationP2O5 property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> IrrigationConcentrationP2O5Property = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("IrrigationConcentrationP2O5");

/// <summary>
/// Gets the EntityValueProperty information on the IsChecked property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?> IsCheckedProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?>("IsChecked");

/// <summary>
/// Gets the EntityValueProperty information on the UndersownCropSowingDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> UndersownCropSowingDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("UndersownCropSowingDate");

/// <summary>
/// Gets the EntityValueProperty information on the UndersownCropDestructionDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> UndersownCropDestructionDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("UndersownCropDestructionDate");

/// <summary>
/// Gets the EntityValueProperty information on the ObjectiveYield property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> ObjectiveYieldProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("ObjectiveYield");

/// <summary>
/// Gets the EntityValueProperty information on the TheoricYield property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> TheoricYieldProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("TheoricYield");

/// <summary>
/// Gets the EntityValueProperty information on the VarietyId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> VarietyIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("VarietyId");

/// <summary>
/// Gets the EntityValueProperty information on the PlotVarietyId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PlotVarietyIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PlotVarietyId");

/// <summary>
/// Gets the EntityValueProperty information on the VarietyOutletId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> VarietyOutletIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("VarietyOutletId");

/// <summary>
/// Gets the EntityValueProperty information on the HarvestingDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> HarvestingDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("HarvestingDate");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousHarvestingDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> PreviousHarvestingDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("PreviousHarvestingDate");

/// <summary>
/// Gets the EntityValueProperty information on the NBalanceStartingDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> NBalanceStartingDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("NBalanceStartingDate");

/// <summary>
/// Gets the EntityValueProperty information on the PrevNBalanceStartingDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> PrevNBalanceStartingDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("PrevNBalanceStartingDate");

/// <summary>
/// Gets the EntityValueProperty information on the HaulmStrippingDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> HaulmStrippingDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("HaulmStrippingDate");

/// <summary>
/// Gets the EntityValueProperty information on the NBalanceStartDensity property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> NBalanceStartDensityProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("NBalanceStartDensity");

/// <summary>
/// Gets the EntityValueProperty information on the NAbsorbedCereals property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> NAbsorbedCerealsProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("NAbsorbedCereals");

/// <summary>
/// Gets the EntityValueProperty information on the NAbsorbedLin property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> NAbsorbedLinProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("NAbsorbedLin");

/// <summary>
/// Gets the EntityValueProperty information on the LinNBalanceStartDevelopmentId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> LinNBalanceStartDevelopmentIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("LinNBalanceStartDevelopmentId");

/// <summary>
/// Gets the EntityValueProperty information on the NAbsorbedCanola property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> NAbsorbedCanolaProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("NAbsorbedCanola");

/// <summary>
/// Gets the EntityValueProperty information on the CanolaFreshWeightBegWinter property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> CanolaFreshWeightBegWinterProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("CanolaFreshWeightBegWinter");

/// <summary>
/// Gets the EntityValueProperty information on the CanolaFreshWeightEndWinter property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> CanolaFreshWeightEndWinterProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("CanolaFreshWeightEndWinter");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousYield property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PreviousYieldProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PreviousYield");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateYield property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PenultimateYieldProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PenultimateYield");

/// <summary>
/// Gets the EntityValueProperty information on the SowingDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> SowingDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("SowingDate");

/// <summary>
/// Gets the EntityValueProperty information on the DestructionDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> DestructionDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("DestructionDate");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousDestructionDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> PreviousDestructionDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("PreviousDestructionDate");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateDestructionDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> PenultimateDestructionDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("PenultimateDestructionDate");

/// <summary>
/// Gets the EntityValueProperty information on the MeadowDestrSince10Years property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?> MeadowDestrSince10YearsProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?>("MeadowDestrSince10Years");

/// <summary>
/// Gets the EntityValueProperty information on the ResiduAnalysisDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> ResiduAnalysisDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("ResiduAnalysisDate");

/// <summary>
/// Gets the EntityValueProperty information on the EstimatedRemains property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> EstimatedRemainsProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("EstimatedRemains");

/// <summary>
/// Gets the EntityValueProperty information on the InputRemainsNO3Horizon1 property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> InputRemainsNO3Horizon1Property = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("InputRemainsNO3Horizon1");

/// <summary>
/// Gets the EntityValueProperty information on the InputRemainsNO3Horizon2 property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> InputRemainsNO3Horizon2Property = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("InputRemainsNO3Horizon2");

/// <summary>
/// Gets the EntityValueProperty information on the InputRemainsNO3Horizon3 property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> InputRemainsNO3Horizon3Property = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("InputRemainsNO3Horizon3");

/// <summary>
/// Gets the EntityValueProperty information on the InputRemainsNO3Horizon4 property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> InputRemainsNO3Horizon4Property = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("InputRemainsNO3Horizon4");

/// <summary>
/// Gets the EntityValueProperty information on the InputRemainsNH4Horizon1 property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> InputRemainsNH4Horizon1Property = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("InputRemainsNH4Horizon1");

/// <summary>
/// Gets the EntityValueProperty information on the InputRemainsNH4Horizon2 property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> InputRemainsNH4Horizon2Property = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("InputRemainsNH4Horizon2");

/// <summary>
/// Gets the EntityValueProperty information on the ClayContent property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> ClayContentProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("ClayContent");

/// <summary>
/// Gets the EntityValueProperty information on the TotalCaCO3Content property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> TotalCaCO3ContentProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("TotalCaCO3Content");

/// <summary>
/// Gets the EntityValueProperty information on the OrganicMatter property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> OrganicMatterProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("OrganicMatter");

/// <summary>
/// Gets the EntityValueProperty information on the TotalCarbon property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> TotalCarbonProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("TotalCarbon");

/// <summary>
/// Gets the EntityValueProperty information on the CNRatio property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> CNRatioProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("CNRatio");

/// <summary>
/// Gets the EntityValueProperty information on the IsWheatOnWheat property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?> IsWheatOnWheatProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?>("IsWheatOnWheat");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateIrrigationIntakes property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PenultimateIrrigationIntakesProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PenultimateIrrigationIntakes");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousIrrigationIntakes property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PreviousIrrigationIntakesProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PreviousIrrigationIntakes");

/// <summary>
/// Gets the EntityValueProperty information on the FieldOctoberFebruaryPluvio property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> FieldOctoberFebruaryPluvioProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("FieldOctoberFebruaryPluvio");

/// <summary>
/// Gets the EntityValueProperty information on the FieldOctoberAprilPluvio property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> FieldOctoberAprilPluvioProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("FieldOctoberAprilPluvio");

/// <summary>
/// Gets the EntityValueProperty information on the NextUndersownCropSowingDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> NextUndersownCropSowingDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("NextUndersownCropSowingDate");

/// <summary>
/// Gets the EntityValueProperty information on the EndingAbsorbDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> EndingAbsorbDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("EndingAbsorbDate");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousYieldResidues property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PreviousYieldResiduesProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PreviousYieldResidues");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateYieldResidues property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PenultimateYieldResiduesProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PenultimateYieldResidues");

/// <summary>
/// Gets the EntityValueProperty information on the P2O5SoilContent property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> P2O5SoilContentProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("P2O5SoilContent");

/// <summary>
/// Gets the EntityValueProperty information on the K2OSoilContent property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> K2OSoilContentProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("K2OSoilContent");

/// <summary>
/// Gets the EntityValueProperty information on the LivestockUnitDaysFarmingMode property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> LivestockUnitDaysFarmingModeProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("LivestockUnitDaysFarmingMode");

/// <summary>
/// Gets the EntityValueProperty information on the LivestockUnitFarmingMode property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> LivestockUnitFarmingModeProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("LivestockUnitFarmingMode");

/// <summary>
/// Gets the EntityValueProperty information on the MeadowDaysFarmingMode property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> MeadowDaysFarmingModeProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("MeadowDaysFarmingMode");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousResiduesId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> PreviousResiduesIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("PreviousResiduesId");

/// <summary>
/// Gets the EntityValueProperty information on the NitrogenDoseComputeKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> NitrogenDoseComputeKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("NitrogenDoseComputeKindId");

/// <summary>
/// Gets the EntityValueProperty information on the EastSoilCharacteristicsId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> EastSoilCharacteristicsIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("EastSoilCharacteristicsId");

/// <summary>
/// Gets the EntityValueProperty information on the CenterBourgogneSoilCharacteristicsId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> CenterBourgogneSoilCharacteristicsIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("CenterBourgogneSoilCharacteristicsId");

/// <summary>
/// Gets the EntityValueProperty information on the MassifCentralSoilCharacteristicsId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> MassifCentralSoilCharacteristicsIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("MassifCentralSoilCharacteristicsId");

/// <summary>
/// Gets the EntityValueProperty information on the LorraineSoilCharacteristicsId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> LorraineSoilCharacteristicsIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("LorraineSoilCharacteristicsId");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousClimaticConditionsId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousClimaticConditionsIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousClimaticConditionsId");

/// <summary>
/// Gets the EntityValueProperty information on the MarchCropStateId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> MarchCropStateIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("MarchCropStateId");

/// <summary>
/// Gets the EntityValueProperty information on the UndersownCropKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> UndersownCropKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("UndersownCropKindId");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousCropKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousCropKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousCropKindId");

/// <summary>
/// Gets the EntityValueProperty information on the SoilTextureKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> SoilTextureKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("SoilTextureKindId");

/// <summary>
/// Gets the EntityValueProperty information on the BRETOrganicIntakeFreqId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> BRETOrganicIntakeFreqIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("BRETOrganicIntakeFreqId");

/// <summary>
/// Gets the EntityValueProperty information on the NFOrganicIntakeFreqId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> NFOrganicIntakeFreqIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("NFOrganicIntakeFreqId");

/// <summary>
/// Gets the EntityValueProperty information on the MeadowOrganicIntakeFreqId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> MeadowOrganicIntakeFreqIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("MeadowOrganicIntakeFreqId");

/// <summary>
/// Gets the EntityValueProperty information on the UndersownCrop10YearsFreqId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> UndersownCrop10YearsFreqIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("UndersownCrop10YearsFreqId");

/// <summary>
/// Gets the EntityValueProperty information on the ResiduesBurrying10YearsFreqId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> ResiduesBurrying10YearsFreqIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("ResiduesBurrying10YearsFreqId");

/// <summary>
/// Gets the EntityValueProperty information on the CornFemaleOccupancyCoeffLabelId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> CornFemaleOccupancyCoeffLabelIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("CornFemaleOccupancyCoeffLabelId");

/// <summary>
/// Gets the EntityValueProperty information on the RapeFemaleOccupancyCoeffLabelId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> RapeFemaleOccupancyCoeffLabelIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("RapeFemaleOccupancyCoeffLabelId");

/// <summary>
/// Gets the EntityValueProperty information on the MeadowFarmingModeAppCoeffUseId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> MeadowFarmingModeAppCoeffUseIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("MeadowFarmingModeAppCoeffUseId");

/// <summary>
/// Gets the EntityValueProperty information on the NumberOfTillersId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> NumberOfTillersIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("NumberOfTillersId");

/// <summary>
/// Gets the EntityValueProperty information on the UndersownCropGrowthLevelId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> UndersownCropGrowthLevelIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("UndersownCropGrowthLevelId");

/// <summary>
/// Gets the EntityValueProperty information on the WinterPluviometryId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> WinterPluviometryIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("WinterPluviometryId");

/// <summary>
/// Gets the EntityValueProperty information on the LammasShootId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> LammasShootIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("LammasShootId");

/// <summary>
/// Gets the EntityValueProperty information on the CropSystemId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> CropSystemIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("CropSystemId");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETCropSystemId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETCropSystemIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETCropSystemId");

/// <summary>
/// Gets the EntityValueProperty information on the PulseCropRateId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PulseCropRateIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PulseCropRateId");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETPulseCropRateId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETPulseCropRateIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETPulseCropRateId");

/// <summary>
/// Gets the EntityValueProperty information on the MeslinPulseId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> MeslinPulseIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("MeslinPulseId");

/// <summary>
/// Gets the EntityValueProperty information on the SeasonKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> SeasonKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("SeasonKindId");

/// <summary>
/// Gets the EntityValueProperty information on the MeadowDestrEffectSeasonKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> MeadowDestrEffectSeasonKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("MeadowDestrEffectSeasonKindId");

/// <summary>
/// Gets the EntityValueProperty information on the PenultMeadowFarmingModeId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PenultMeadowFarmingModeIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PenultMeadowFarmingModeId");

/// <summary>
/// Gets the EntityValueProperty information on the PrevMeadowFarmingModeId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PrevMeadowFarmingModeIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PrevMeadowFarmingModeId");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateMeadowKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PenultimateMeadowKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PenultimateMeadowKindId");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousMeadowKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousMeadowKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousMeadowKindId");

/// <summary>
/// Gets the EntityValueProperty information on the MainMeadowFarmingModeId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> MainMeadowFarmingModeIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("MainMeadowFarmingModeId");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousYearsMeadowFarmingModeId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousYearsMeadowFarmingModeIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousYearsMeadowFarmingModeId");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETPrevMeadowFarmingModeId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETPrevMeadowFarmingModeIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETPrevMeadowFarmingModeId");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETPenultMeadowFarmingModeId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETPenultMeadowFarmingModeIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETPenultMeadowFarmingModeId");

/// <summary>
/// Gets the EntityValueProperty information on the CEC property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> CECProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("CEC");

/// <summary>
/// Gets the EntityValueProperty information on the H2OpH property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> H2OpHProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("H2OpH");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousMineralizedNitrogen property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PreviousMineralizedNitrogenProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PreviousMineralizedNitrogen");

/// <summary>
/// Gets the EntityValueProperty information on the PrevUndersownCropDestructDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> PrevUndersownCropDestructDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("PrevUndersownCropDestructDate");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousUndersownCropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousUndersownCropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousUndersownCropId");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousUndersownCropGrowthLevelId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PreviousUndersownCropGrowthLevelIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PreviousUndersownCropGrowthLevelId");

/// <summary>
/// Gets the EntityValueProperty information on the RaisingDate property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> RaisingDateProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, DateTime?>("RaisingDate");

/// <summary>
/// Gets the EntityValueProperty information on the UsefulTank property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> UsefulTankProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("UsefulTank");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousRemainsAfterWinter property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PreviousRemainsAfterWinterProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PreviousRemainsAfterWinter");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETPenultimateOrgIntakeSystemId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETPenultimateOrgIntakeSystemIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETPenultimateOrgIntakeSystemId");

/// <summary>
/// Gets the EntityValueProperty information on the OrganicIntakeCount property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> OrganicIntakeCountProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("OrganicIntakeCount");

/// <summary>
/// Gets the EntityValueProperty information on the MineralIntakeCount property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> MineralIntakeCountProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("MineralIntakeCount");

/// <summary>
/// Gets the EntityValueProperty information on the ComputeToolUse property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?> ComputeToolUseProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?>("ComputeToolUse");

/// <summary>
/// Gets the EntityValueProperty information on the FertiPlotsGroup property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string> FertiPlotsGroupProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, string>("FertiPlotsGroup");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousMineralIntakeDoseN property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PreviousMineralIntakeDoseNProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PreviousMineralIntakeDoseN");

/// <summary>
/// Gets the EntityReferenceProperty information on the FertiPlotNResult property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotNResult, FertiPlotNResultView> FertiPlotNResultProperty = new EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotNResult, FertiPlotNResultView>("FertiPlotNResult");

/// <summary>
/// Gets the EntityValueProperty information on the UseMinValueDose property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?> UseMinValueDoseProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?>("UseMinValueDose");

/// <summary>
/// Gets the EntityValueProperty information on the MeadowNBalanceStartDevelopmentId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> MeadowNBalanceStartDevelopmentIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("MeadowNBalanceStartDevelopmentId");

/// <summary>
/// Gets the EntityValueProperty information on the HasVegetableRotation property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?> HasVegetableRotationProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?>("HasVegetableRotation");

/// <summary>
/// Gets the EntityValueProperty information on the RemainsBegWinter property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> RemainsBegWinterProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("RemainsBegWinter");

/// <summary>
/// Gets the EntityValueProperty information on the IsIrrigatedPrevious property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?> IsIrrigatedPreviousProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?>("IsIrrigatedPrevious");

/// <summary>
/// Gets the EntityValueProperty information on the P2O5AnalysisKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?> P2O5AnalysisKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, int?>("P2O5AnalysisKindId");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateMineralIntakeDoseP property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PenultimateMineralIntakeDosePProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PenultimateMineralIntakeDoseP");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousMineralIntakeDoseP property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PreviousMineralIntakeDosePProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PreviousMineralIntakeDoseP");

/// <summary>
/// Gets the EntityReferenceProperty information on the FertiPlotPResult property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotPResult, FertiPlotPResultView> FertiPlotPResultProperty = new EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotPResult, FertiPlotPResultView>("FertiPlotPResult");

/// <summary>
/// Gets the EntityValueProperty information on the K2OSoilContentUnitId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> K2OSoilContentUnitIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("K2OSoilContentUnitId");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateMineralIntakeDoseK property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PenultimateMineralIntakeDoseKProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PenultimateMineralIntakeDoseK");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousMineralIntakeDoseK property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PreviousMineralIntakeDoseKProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PreviousMineralIntakeDoseK");

/// <summary>
/// Gets the EntityReferenceProperty information on the FertiPlotKResult property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotKResult, FertiPlotKResultView> FertiPlotKResultProperty = new EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotKResult, FertiPlotKResultView>("FertiPlotKResult");

/// <summary>
/// Gets the EntityValueProperty information on the FineSilt property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> FineSiltProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("FineSilt");

/// <summary>
/// Gets the EntityValueProperty information on the CoarseSilt property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> CoarseSiltProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("CoarseSilt");

/// <summary>
/// Gets the EntityValueProperty information on the HasPreviousSulfurIntakes property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?> HasPreviousSulfurIntakesProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, short?>("HasPreviousSulfurIntakes");

/// <summary>
/// Gets the EntityReferenceProperty information on the FertiPlotPluvio property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotPluvio, FertiPlotPluvioView> FertiPlotPluvioProperty = new EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotPluvio, FertiPlotPluvioView>("FertiPlotPluvio");

/// <summary>
/// Gets the EntityReferenceProperty information on the FertiPlotSResult property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotSResult, FertiPlotSResultView> FertiPlotSResultProperty = new EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotSResult, FertiPlotSResultView>("FertiPlotSResult");

/// <summary>
/// Gets the EntityValueProperty information on the MgOSoilContent property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> MgOSoilContentProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("MgOSoilContent");

/// <summary>
/// Gets the EntityValueProperty information on the MgOSoilContentUnitId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> MgOSoilContentUnitIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("MgOSoilContentUnitId");

/// <summary>
/// Gets the EntityValueProperty information on the PreviousMineralIntakeDoseMG property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PreviousMineralIntakeDoseMGProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PreviousMineralIntakeDoseMG");

/// <summary>
/// Gets the EntityValueProperty information on the PenultimateMineralIntakeDoseMG property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> PenultimateMineralIntakeDoseMGProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("PenultimateMineralIntakeDoseMG");

/// <summary>
/// Gets the EntityReferenceProperty information on the FertiPlotMGResult property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotMGResult, FertiPlotMGResultView> FertiPlotMGResultProperty = new EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotMGResult, FertiPlotMGResultView>("FertiPlotMGResult");

/// <summary>
/// Gets the EntityValueProperty information on the LimingDepthId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid> LimingDepthIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid>("LimingDepthId");

/// <summary>
/// Gets the EntityValueProperty information on the NextCropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> NextCropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("NextCropId");

/// <summary>
/// Gets the EntityValueProperty information on the PostNextCropId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> PostNextCropIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("PostNextCropId");

/// <summary>
/// Gets the EntityValueProperty information on the SamplingDepth property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> SamplingDepthProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("SamplingDepth");

/// <summary>
/// Gets the EntityValueProperty information on the FineSand property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> FineSandProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("FineSand");

/// <summary>
/// Gets the EntityValueProperty information on the CoarseSand property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> CoarseSandProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("CoarseSand");

/// <summary>
/// Gets the EntityValueProperty information on the IsDrained property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?> IsDrainedProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?>("IsDrained");

/// <summary>
/// Gets the EntityReferenceProperty information on the FertiPlotCaOResult property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotCaOResult, FertiPlotCaOResultView> FertiPlotCaOResultProperty = new EntityReferenceProperty<FertiPlotDescription, FertiPlotDescriptionView, FertiPlotCaOResult, FertiPlotCaOResultView>("FertiPlotCaOResult");

/// <summary>
/// Gets the EntityValueProperty information on the ResidueYield property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?> ResidueYieldProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, decimal?>("ResidueYield");

/// <summary>
/// Gets the EntityValueProperty information on the ResidueYieldUnitId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> ResidueYieldUnitIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("ResidueYieldUnitId");

/// <summary>
/// Gets the EntityValueProperty information on the IsExportedGrapeStalks property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?> IsExportedGrapeStalksProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, bool?>("IsExportedGrapeStalks");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETUndersownCropPulseCropRateId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETUndersownCropPulseCropRateIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETUndersownCropPulseCropRateId");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETSecondaryCropPulseCropRateId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETSecondaryCropPulseCropRateIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETSecondaryCropPulseCropRateId");

/// <summary>
/// Gets the EntityValueProperty information on the GBRETUndersownCropKindId property.
/// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
public static readonly EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?> GBRETUndersownCropKindIdProperty = new EntityValueProperty<FertiPlotDescription, FertiPlotDescriptionView, Guid?>("GBRETUndersownCropKindId");


		#pragma warning restore 419
        #endregion



    }

}
