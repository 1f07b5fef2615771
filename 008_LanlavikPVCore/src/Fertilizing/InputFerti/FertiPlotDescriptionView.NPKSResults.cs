#pragma warning disable 109
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Media.Animation;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    #region FertiPlotDescription

    public partial class FertiPlotDescriptionView : EntityViewBase<FertiPlotDescription>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> GBRETPulseCropRateId
        {
            get { return GetValue<System.Nullable<System.Guid>>(GBRETPulseCropRateIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(GBRETPulseCropRateIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> MeslinPulseId
        {
            get { return GetValue<System.Nullable<System.Guid>>(MeslinPulseIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(MeslinPulseIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> SeasonKindId
        {
            get { return GetValue<System.Nullable<System.Guid>>(SeasonKindIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(SeasonKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> MeadowDestrEffectSeasonKindId
        {
            get { return GetValue<System.Nullable<System.Guid>>(MeadowDestrEffectSeasonKindIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(MeadowDestrEffectSeasonKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> PenultMeadowFarmingModeId
        {
            get { return GetValue<System.Nullable<System.Guid>>(PenultMeadowFarmingModeIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(PenultMeadowFarmingModeIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> PrevMeadowFarmingModeId
        {
            get { return GetValue<System.Nullable<System.Guid>>(PrevMeadowFarmingModeIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(PrevMeadowFarmingModeIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> PenultimateMeadowKindId
        {
            get { return GetValue<System.Nullable<System.Guid>>(PenultimateMeadowKindIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(PenultimateMeadowKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> PreviousMeadowKindId
        {
            get { return GetValue<System.Nullable<System.Guid>>(PreviousMeadowKindIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(PreviousMeadowKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> MainMeadowFarmingModeId
        {
            get { return GetValue<System.Nullable<System.Guid>>(MainMeadowFarmingModeIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(MainMeadowFarmingModeIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> PreviousYearsMeadowFarmingModeId
        {
            get { return GetValue<System.Nullable<System.Guid>>(PreviousYearsMeadowFarmingModeIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(PreviousYearsMeadowFarmingModeIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> GBRETPrevMeadowFarmingModeId
        {
            get { return GetValue<System.Nullable<System.Guid>>(GBRETPrevMeadowFarmingModeIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(GBRETPrevMeadowFarmingModeIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> GBRETPenultMeadowFarmingModeId
        {
            get { return GetValue<System.Nullable<System.Guid>>(GBRETPenultMeadowFarmingModeIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(GBRETPenultMeadowFarmingModeIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> CEC
        {
            get { return GetValue<System.Nullable<decimal>>(CECProperty); }
            set { SetValue<System.Nullable<decimal>>(CECProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> H2OpH
        {
            get { return GetValue<System.Nullable<decimal>>(H2OpHProperty); }
            set { SetValue<System.Nullable<decimal>>(H2OpHProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> PreviousMineralizedNitrogen
        {
            get { return GetValue<System.Nullable<decimal>>(PreviousMineralizedNitrogenProperty); }
            set { SetValue<System.Nullable<decimal>>(PreviousMineralizedNitrogenProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.DateTime> PrevUndersownCropDestructDate
        {
            get { return GetValue<System.Nullable<System.DateTime>>(PrevUndersownCropDestructDateProperty); }
            set { SetValue<System.Nullable<System.DateTime>>(PrevUndersownCropDestructDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> PreviousUndersownCropId
        {
            get { return GetValue<System.Nullable<System.Guid>>(PreviousUndersownCropIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(PreviousUndersownCropIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> PreviousUndersownCropGrowthLevelId
        {
            get { return GetValue<System.Nullable<System.Guid>>(PreviousUndersownCropGrowthLevelIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(PreviousUndersownCropGrowthLevelIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.DateTime> RaisingDate
        {
            get { return GetValue<System.Nullable<System.DateTime>>(RaisingDateProperty); }
            set { SetValue<System.Nullable<System.DateTime>>(RaisingDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<int> UsefulTank
        {
            get { return GetValue<System.Nullable<int>>(UsefulTankProperty); }
            set { SetValue<System.Nullable<int>>(UsefulTankProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> PreviousRemainsAfterWinter
        {
            get { return GetValue<System.Nullable<decimal>>(PreviousRemainsAfterWinterProperty); }
            set { SetValue<System.Nullable<decimal>>(PreviousRemainsAfterWinterProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> GBRETPenultimateOrgIntakeSystemId
        {
            get { return GetValue<System.Nullable<System.Guid>>(GBRETPenultimateOrgIntakeSystemIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(GBRETPenultimateOrgIntakeSystemIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<int> OrganicIntakeCount
        {
            get { return GetValue<System.Nullable<int>>(OrganicIntakeCountProperty); }
            set { SetValue<System.Nullable<int>>(OrganicIntakeCountProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<int> MineralIntakeCount
        {
            get { return GetValue<System.Nullable<int>>(MineralIntakeCountProperty); }
            set { SetValue<System.Nullable<int>>(MineralIntakeCountProperty, value); }
        }
        
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<bool> ComputeToolUse
        {
            get { return GetValue<System.Nullable<bool>>(ComputeToolUseProperty); }
            set { SetValue<System.Nullable<bool>>(ComputeToolUseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public string FertiPlotsGroup
        {
            get { return GetValue<string>(FertiPlotsGroupProperty); }
            set { SetValue<string>(FertiPlotsGroupProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> PreviousMineralIntakeDoseN
        {
            get { return GetValue<System.Nullable<decimal>>(PreviousMineralIntakeDoseNProperty); }
            set { SetValue<System.Nullable<decimal>>(PreviousMineralIntakeDoseNProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public FertiPlotNResultView FertiPlotNResult
        {
            get { return GetValue<FertiPlotNResultView>(FertiPlotNResultProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<short> UseMinValueDose
        {
            get { return GetValue<System.Nullable<short>>(UseMinValueDoseProperty); }
            set { SetValue<System.Nullable<short>>(UseMinValueDoseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> MeadowNBalanceStartDevelopmentId
        {
            get { return GetValue<System.Nullable<System.Guid>>(MeadowNBalanceStartDevelopmentIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(MeadowNBalanceStartDevelopmentIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<bool> HasVegetableRotation
        {
            get { return GetValue<System.Nullable<bool>>(HasVegetableRotationProperty); }
            set { SetValue<System.Nullable<bool>>(HasVegetableRotationProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> RemainsBegWinter
        {
            get { return GetValue<System.Nullable<decimal>>(RemainsBegWinterProperty); }
            set { SetValue<System.Nullable<decimal>>(RemainsBegWinterProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<bool> IsIrrigatedPrevious
        {
            get { return GetValue<System.Nullable<bool>>(IsIrrigatedPreviousProperty); }
            set { SetValue<System.Nullable<bool>>(IsIrrigatedPreviousProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<int> P2O5AnalysisKindId
        {
            get { return GetValue<System.Nullable<int>>(P2O5AnalysisKindIdProperty); }
            set { SetValue<System.Nullable<int>>(P2O5AnalysisKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> PenultimateMineralIntakeDoseP
        {
            get { return GetValue<System.Nullable<decimal>>(PenultimateMineralIntakeDosePProperty); }
            set { SetValue<System.Nullable<decimal>>(PenultimateMineralIntakeDosePProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> PreviousMineralIntakeDoseP
        {
            get { return GetValue<System.Nullable<decimal>>(PreviousMineralIntakeDosePProperty); }
            set { SetValue<System.Nullable<decimal>>(PreviousMineralIntakeDosePProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public FertiPlotPResultView FertiPlotPResult
        {
            get { return GetValue<FertiPlotPResultView>(FertiPlotPResultProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> K2OSoilContentUnitId
        {
            get { return GetValue<System.Nullable<System.Guid>>(K2OSoilContentUnitIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(K2OSoilContentUnitIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> PenultimateMineralIntakeDoseK
        {
            get { return GetValue<System.Nullable<decimal>>(PenultimateMineralIntakeDoseKProperty); }
            set { SetValue<System.Nullable<decimal>>(PenultimateMineralIntakeDoseKProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> PreviousMineralIntakeDoseK
        {
            get { return GetValue<System.Nullable<decimal>>(PreviousMineralIntakeDoseKProperty); }
            set { SetValue<System.Nullable<decimal>>(PreviousMineralIntakeDoseKProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public FertiPlotKResultView FertiPlotKResult
        {
            get { return GetValue<FertiPlotKResultView>(FertiPlotKResultProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> FineSilt
        {
            get { return GetValue<System.Nullable<decimal>>(FineSiltProperty); }
            set { SetValue<System.Nullable<decimal>>(FineSiltProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> CoarseSilt
        {
            get { return GetValue<System.Nullable<decimal>>(CoarseSiltProperty); }
            set { SetValue<System.Nullable<decimal>>(CoarseSiltProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<short> HasPreviousSulfurIntakes
        {
            get { return GetValue<System.Nullable<short>>(HasPreviousSulfurIntakesProperty); }
            set { SetValue<System.Nullable<short>>(HasPreviousSulfurIntakesProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public FertiPlotPluvioView FertiPlotPluvio
        {
            get { return GetValue<FertiPlotPluvioView>(FertiPlotPluvioProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public FertiPlotSResultView FertiPlotSResult
        {
            get { return GetValue<FertiPlotSResultView>(FertiPlotSResultProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<decimal> MgOSoilContent
        {
            get { return GetValue<System.Nullable<decimal>>(MgOSoilContentProperty); }
            set { SetValue<System.Nullable<decimal>>(MgOSoilContentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public System.Nullable<System.Guid> MgOSoilContentUnitId
        {
            get { return GetValue<System.Nullable<System.Guid>>(MgOSoilContentUnitIdProperty); }
            set { SetValue<System.Nullable<System.Guid>>(MgOSoilContentUnitIdProperty, value); }
        }
    }

    #endregion
}
