using System;
using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer
{
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractView]
    public class FertilizerCuadernoInfoView : EntityViewBase<FertilizerCuadernoInfo>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityInstanceProperty<FertilizerCuadernoInfo, FertilizerCuadernoInfoView> FertilizerCuadernoInfoViewInstance = new EntityInstanceProperty<FertilizerCuadernoInfo, FertilizerCuadernoInfoView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<FertilizerCuadernoInfo, FertilizerCuadernoInfoView, String> SiexCodeProperty = new EntityValueProperty<FertilizerCuadernoInfo, FertilizerCuadernoInfoView, String>("SiexCode");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public String SiexCode {
            get { return GetValue(SiexCodeProperty); }
            set { SetValue(SiexCodeProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<FertilizerCuadernoInfo, FertilizerCuadernoInfoView, Int16?> FertilizerMaterialIdProperty = new EntityValueProperty<FertilizerCuadernoInfo, FertilizerCuadernoInfoView, Int16?>("FertilizerMaterialId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public Int16? FertilizerMaterialId {
            get { return GetValue(FertilizerMaterialIdProperty); }
            set { SetValue(FertilizerMaterialIdProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<FertilizerCuadernoInfo, FertilizerCuadernoInfoView, String> FertilizerMaterialSiexCodeProperty = new EntityValueProperty<FertilizerCuadernoInfo, FertilizerCuadernoInfoView, String>("FertilizerMaterialSiexCode");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public String FertilizerMaterialSiexCode {
            get { return GetValue(FertilizerMaterialSiexCodeProperty); }
            set { SetValue(FertilizerMaterialSiexCodeProperty, value); }
        }
    }
}
