namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    #region Using Directives

    using System;
    using System.CodeDom.Compiler;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    #endregion Using Directives

    public partial class FertiPlotDescriptionView : EntityViewBase<FertiPlotDescription>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? InputRemainsNH4Horizon2
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)InputRemainsNH4Horizon2Property); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)InputRemainsNH4Horizon2Property, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? ClayContent
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)ClayContentProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)ClayContentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalCaCO3Content
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)TotalCaCO3ContentProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)TotalCaCO3ContentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? OrganicMatter
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)OrganicMatterProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)OrganicMatterProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalCarbon
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)TotalCarbonProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)TotalCarbonProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CNRatio
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)CNRatioProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)CNRatioProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsWheatOnWheat
        {
            get { return GetValue((IInputPropertyDescriptor<short?>)IsWheatOnWheatProperty); }
            set { SetValue((IInputPropertyDescriptor<short?>)IsWheatOnWheatProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PenultimateIrrigationIntakes
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)PenultimateIrrigationIntakesProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)PenultimateIrrigationIntakesProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousIrrigationIntakes
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)PreviousIrrigationIntakesProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)PreviousIrrigationIntakesProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? FieldOctoberFebruaryPluvio
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)FieldOctoberFebruaryPluvioProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)FieldOctoberFebruaryPluvioProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? FieldOctoberAprilPluvio
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)FieldOctoberAprilPluvioProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)FieldOctoberAprilPluvioProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? NextUndersownCropSowingDate
        {
            get { return GetValue((IInputPropertyDescriptor<DateTime?>)NextUndersownCropSowingDateProperty); }
            set { SetValue((IInputPropertyDescriptor<DateTime?>)NextUndersownCropSowingDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? EndingAbsorbDate
        {
            get { return GetValue((IInputPropertyDescriptor<DateTime?>)EndingAbsorbDateProperty); }
            set { SetValue((IInputPropertyDescriptor<DateTime?>)EndingAbsorbDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousYieldResidues
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)PreviousYieldResiduesProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)PreviousYieldResiduesProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PenultimateYieldResidues
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)PenultimateYieldResiduesProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)PenultimateYieldResiduesProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? P2O5SoilContent
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)P2O5SoilContentProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)P2O5SoilContentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? K2OSoilContent
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)K2OSoilContentProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)K2OSoilContentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? LivestockUnitDaysFarmingMode
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)LivestockUnitDaysFarmingModeProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)LivestockUnitDaysFarmingModeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? LivestockUnitFarmingMode
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)LivestockUnitFarmingModeProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)LivestockUnitFarmingModeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MeadowDaysFarmingMode
        {
            get { return GetValue((IInputPropertyDescriptor<decimal?>)MeadowDaysFarmingModeProperty); }
            set { SetValue((IInputPropertyDescriptor<decimal?>)MeadowDaysFarmingModeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? PreviousResiduesId
        {
            get { return GetValue((IInputPropertyDescriptor<int?>)PreviousResiduesIdProperty); }
            set { SetValue((IInputPropertyDescriptor<int?>)PreviousResiduesIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? NitrogenDoseComputeKindId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)NitrogenDoseComputeKindIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)NitrogenDoseComputeKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? EastSoilCharacteristicsId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)EastSoilCharacteristicsIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)EastSoilCharacteristicsIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? CenterBourgogneSoilCharacteristicsId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)CenterBourgogneSoilCharacteristicsIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)CenterBourgogneSoilCharacteristicsIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? MassifCentralSoilCharacteristicsId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)MassifCentralSoilCharacteristicsIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)MassifCentralSoilCharacteristicsIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? LorraineSoilCharacteristicsId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)LorraineSoilCharacteristicsIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)LorraineSoilCharacteristicsIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? PreviousClimaticConditionsId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)PreviousClimaticConditionsIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)PreviousClimaticConditionsIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? MarchCropStateId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)MarchCropStateIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)MarchCropStateIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? UndersownCropKindId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)UndersownCropKindIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)UndersownCropKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? PreviousCropKindId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)PreviousCropKindIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)PreviousCropKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? SoilTextureKindId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)SoilTextureKindIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)SoilTextureKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? BRETOrganicIntakeFreqId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)BRETOrganicIntakeFreqIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)BRETOrganicIntakeFreqIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid NFOrganicIntakeFreqId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid>)NFOrganicIntakeFreqIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid>)NFOrganicIntakeFreqIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid MeadowOrganicIntakeFreqId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid>)MeadowOrganicIntakeFreqIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid>)MeadowOrganicIntakeFreqIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid UndersownCrop10YearsFreqId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid>)UndersownCrop10YearsFreqIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid>)UndersownCrop10YearsFreqIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ResiduesBurrying10YearsFreqId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid>)ResiduesBurrying10YearsFreqIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid>)ResiduesBurrying10YearsFreqIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? CornFemaleOccupancyCoeffLabelId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)CornFemaleOccupancyCoeffLabelIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)CornFemaleOccupancyCoeffLabelIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? RapeFemaleOccupancyCoeffLabelId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)RapeFemaleOccupancyCoeffLabelIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)RapeFemaleOccupancyCoeffLabelIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? MeadowFarmingModeAppCoeffUseId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)MeadowFarmingModeAppCoeffUseIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)MeadowFarmingModeAppCoeffUseIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? NumberOfTillersId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)NumberOfTillersIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)NumberOfTillersIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? UndersownCropGrowthLevelId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)UndersownCropGrowthLevelIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)UndersownCropGrowthLevelIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? WinterPluviometryId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)WinterPluviometryIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)WinterPluviometryIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? LammasShootId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)LammasShootIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)LammasShootIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? CropSystemId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)CropSystemIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)CropSystemIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? GBRETCropSystemId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)GBRETCropSystemIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)GBRETCropSystemIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? PulseCropRateId
        {
            get { return GetValue((IInputPropertyDescriptor<Guid?>)PulseCropRateIdProperty); }
            set { SetValue((IInputPropertyDescriptor<Guid?>)PulseCropRateIdProperty, value); }
        }
    }
}
