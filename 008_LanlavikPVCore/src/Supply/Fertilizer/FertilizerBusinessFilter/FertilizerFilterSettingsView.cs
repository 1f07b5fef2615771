using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Core.Supply.Fertilizer.FertilizerBusinessFilter
{
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractView]
    public class FertilizerFilterSettingsView : SettingsBaseView<FertilizerFilterSettings>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityInstanceProperty<FertilizerFilterSettings, FertilizerFilterSettingsView> FertilizerFilterSettingsViewInstance = new EntityInstanceProperty<FertilizerFilterSettings, FertilizerFilterSettingsView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<FertilizerFilterSettings, FertilizerFilterSettingsView, Int32> FertilizerKindsProperty = new EntityListPrimitiveProperty<FertilizerFilterSettings, FertilizerFilterSettingsView, Int32>("FertilizerKinds");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public IList<int> FertilizerKinds {
            get { return GetValue(FertilizerKindsProperty); }
            set { SetValue(FertilizerKindsProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<FertilizerFilterSettings, FertilizerFilterSettingsView, Guid> ThirdIdProperty = new EntityValueProperty<FertilizerFilterSettings, FertilizerFilterSettingsView, Guid>("ThirdId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public Guid ThirdId {
            get { return GetValue(ThirdIdProperty); }
            set { SetValue(ThirdIdProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<FertilizerFilterSettings, FertilizerFilterSettingsView, String> NameFilteringProperty = new EntityValueProperty<FertilizerFilterSettings, FertilizerFilterSettingsView, String>("NameFiltering");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0"), ContractGetter]
        public String NameFiltering {
            get { return GetValue(NameFilteringProperty); }
            set { SetValue(NameFilteringProperty, value); }
        }
    }
}
