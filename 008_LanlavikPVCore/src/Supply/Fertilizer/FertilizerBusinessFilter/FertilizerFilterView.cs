using System;
using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Core.Supply.Fertilizer.FertilizerBusinessFilter
{
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractView]
    public class FertilizerFilterView : FilterBaseView<FertilizerFilter>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityInstanceProperty<FertilizerFilter, FertilizerFilterView> FertilizerFilterViewInstance = new EntityInstanceProperty<FertilizerFilter, FertilizerFilterView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<FertilizerFilter, FertilizerFilterView, FertilizerInfoLevels> FertilizerInfoLevelsProperty = new EntityValueProperty<FertilizerFilter, FertilizerFilterView, FertilizerInfoLevels>("FertilizerInfoLevels");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public FertilizerInfoLevels FertilizerInfoLevels {
            get { return GetValue(FertilizerInfoLevelsProperty); }
            set { SetValue(FertilizerInfoLevelsProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<FertilizerFilter, FertilizerFilterView, SupplyDataKinds> FertilizerDataKindsProperty = new EntityValueProperty<FertilizerFilter, FertilizerFilterView, SupplyDataKinds>("FertilizerDataKinds");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public SupplyDataKinds FertilizerDataKinds {
            get { return GetValue(FertilizerDataKindsProperty); }
            set { SetValue(FertilizerDataKindsProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityReferenceProperty<FertilizerFilter, FertilizerFilterView, FertilizerFilterSettings, FertilizerFilterSettingsView> FertilizerFilterSettingsProperty = new EntityReferenceProperty<FertilizerFilter, FertilizerFilterView, FertilizerFilterSettings, FertilizerFilterSettingsView>("FertilizerFilterSettings");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public FertilizerFilterSettingsView FertilizerFilterSettings {
            get { return GetValue(FertilizerFilterSettingsProperty); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<FertilizerFilter, FertilizerFilterView, Boolean?> IsWarningTestNeededProperty = new EntityValueProperty<FertilizerFilter, FertilizerFilterView, Boolean?>("IsWarningTestNeeded");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public Boolean? IsWarningTestNeeded {
            get { return GetValue(IsWarningTestNeededProperty); }
            set { SetValue(IsWarningTestNeededProperty, value); }
        }
    }
}
