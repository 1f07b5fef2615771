#nullable disable
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock.InputEffluentStock
{
    public class EffluentStockView : EntityViewBase<Common.Fertilizing.EffluentStock.EffluentStock>
    {

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView> EffluentStockViewInstance = new EntityInstanceProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, System.Guid> IdProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, System.Guid>("Id");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, System.Guid> FertilizerIdProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, System.Guid>("FertilizerId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> EstimatedProductionProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("EstimatedProduction");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> CalculatedProductionProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("CalculatedProduction");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> ExportedQuantityProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("ExportedQuantity");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, System.Guid> FarmIdProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, System.Guid>("FarmId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, System.Guid> HarvestYearIdProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, System.Guid>("HarvestYearId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> ImportedQuantityProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("ImportedQuantity");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, short?> IsPreviousHarvestYearStockModifiedProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, short?>("IsPreviousHarvestYearStockModified");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> NProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("N");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> PreviousHarvestYearStockProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("PreviousHarvestYearStock");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> EndingStockProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("EndingStock");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> SurfaceProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("Surface");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> TreatmentProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("Treatment");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, short?> IsProducedInFarmProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, short?>("IsProducedInFarm");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> FertilizerDeliveryNoteImportQuantityProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("FertilizerDeliveryNoteImportQuantity");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?> FertilizerDeliveryNoteExportQuantityProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, decimal?>("FertilizerDeliveryNoteExportQuantity");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, FertilizerProductionKind> FertilizerProductionProperty = new EntityValueProperty<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView, FertilizerProductionKind>("FertilizerProduction");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get => GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FertilizerId
        {
            get => GetValue(FertilizerIdProperty);
            set => SetValue(FertilizerIdProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? EstimatedProduction
        {
            get => GetValue(EstimatedProductionProperty);
            set => SetValue(EstimatedProductionProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CalculatedProduction
        {
            get => GetValue(CalculatedProductionProperty);
            set => SetValue(CalculatedProductionProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? ExportedQuantity
        {
            get => GetValue(ExportedQuantityProperty);
            set => SetValue(ExportedQuantityProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmId
        {
            get => GetValue(FarmIdProperty);
            set => SetValue(FarmIdProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid HarvestYearId
        {
            get => GetValue(HarvestYearIdProperty);
            set => SetValue(HarvestYearIdProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? ImportedQuantity
        {
            get => GetValue(ImportedQuantityProperty);
            set => SetValue(ImportedQuantityProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsPreviousHarvestYearStockModified
        {
            get => GetValue(IsPreviousHarvestYearStockModifiedProperty);
            set => SetValue(IsPreviousHarvestYearStockModifiedProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? N
        {
            get => GetValue(NProperty);
            set => SetValue(NProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousHarvestYearStock
        {
            get => GetValue(PreviousHarvestYearStockProperty);
            set => SetValue(PreviousHarvestYearStockProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? EndingStock
        {
            get => GetValue(EndingStockProperty);
            set => SetValue(EndingStockProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Surface
        {
            get => GetValue(SurfaceProperty);
            set => SetValue(SurfaceProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Treatment
        {
            get => GetValue(TreatmentProperty);
            set => SetValue(TreatmentProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsProducedInFarm
        {
            get => GetValue(IsProducedInFarmProperty);
            set => SetValue(IsProducedInFarmProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? FertilizerDeliveryNoteImportQuantity
        {
            get => GetValue(FertilizerDeliveryNoteImportQuantityProperty);
            set => SetValue(FertilizerDeliveryNoteImportQuantityProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? FertilizerDeliveryNoteExportQuantity
        {
            get => GetValue(FertilizerDeliveryNoteExportQuantityProperty);
            set => SetValue(FertilizerDeliveryNoteExportQuantityProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FertilizerProductionKind FertilizerProduction
        {
            get => GetValue(FertilizerProductionProperty);
            set => SetValue(FertilizerProductionProperty, value);
        }

        [DependOn(nameof(FertilizerId))]
        public string Name { get; set; }

        [DependOn(nameof(FertilizerId))]
        public int SupplyKindId { get; set; }

        [DependOn(nameof(FertilizerId))]
        public decimal Content { get; set; }

        [DependOn(nameof(FertilizerId))]
        public decimal LivestockOrigin { get; set; }

        [DependOn(nameof(FertilizerId))]
        public bool IsStandardizedOrApproved { get; set; }

        [DependOn(Common.Fertilizing.EffluentStock.EffluentStock.MemberNames.EstimatedProduction)]
        [DependOn(Common.Fertilizing.EffluentStock.EffluentStock.MemberNames.PreviousHarvestYearStock)]
        [DependOn(Common.Fertilizing.EffluentStock.EffluentStock.MemberNames.ImportedQuantity)]
        [DependOn(Common.Fertilizing.EffluentStock.EffluentStock.MemberNames.ExportedQuantity)]
        public decimal ManageableQuantity
        {
            get => (EstimatedProduction.HasValue ? EstimatedProduction.Value : 0) + (PreviousHarvestYearStock.HasValue ? PreviousHarvestYearStock.Value : 0) + (ImportedQuantity.HasValue ? ImportedQuantity.Value : 0) - (ExportedQuantity.HasValue ? ExportedQuantity.Value : 0);
        }

        public decimal? AvailableEffluentStock { get; set; }

        public decimal AvailableEffluentStockPercent
        {
            get => ManageableQuantity > 0 ? AvailableEffluentStock.GetValueOrDefault() / ManageableQuantity * 100 : 0;
        }

        [DependOn(nameof(FertilizerId))]
        public System.Guid UnitId { get; set; }

        [DependOn(nameof(FertilizerId))]
        public string UnitSymbol { get; set; }

        [DependOn(Common.Fertilizing.EffluentStock.EffluentStock.MemberNames.FarmId)]
        public RightType FertilizerIdRightType
        {
            get => GuidHelper.IsNullOrEmpty(FarmId) ? RightType.ReadWrite: ProducedInFarmRightType;
        }

        public RightType ProducedInFarmRightType { get; set; }

        public RightType ReversedProducedInFarmRightType
        {
            get => ProducedInFarmRightType == RightType.ReadOnly ? RightType.ReadWrite : RightType.ReadOnly;
        }

        public RightType EndingStockRightType { get; set; }

        public string CalculatedProductionFormatText
        {
            get => IsProducedInFarm > 0 ? "##,##0.#" :  "##,###.#";
        }

        public string CalculatedProductionInputFormatText
        {
            get => IsProducedInFarm > 0 ? "####0.###" : "#####.###";
        }

        public string TreatmentFormatText
        {
            get => IsProducedInFarm > 0 ? "##0.##" : "###.##";
        }

        public string NFormatText
        {
            get => IsProducedInFarm > 0 ? "#,###,##0" : "#,###,###";
        }

        static EffluentStockView()
        {
            EffluentStockViewInstance.Validating += EffluentStockViewInstance_Validating;
        }

        private static void EffluentStockViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Fertilizing.EffluentStock.EffluentStock, EffluentStockView> e)
        {
            var result = new Data.BusinessResult();
            new EffluentStockRule().CheckEffluentStock(e.EntityView.UpdatingEntity, result);
            if (result.HasViolations())
            {
                e.BusinessResult.Merge(result);
            }
        }
    }
}
