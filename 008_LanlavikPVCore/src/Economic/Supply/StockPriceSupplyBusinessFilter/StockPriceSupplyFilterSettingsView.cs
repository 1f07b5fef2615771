#pragma warning disable CS0108
#pragma warning disable IW000
namespace Lanlavik.PV.Core.Economic.Supply.StockPriceSupplyBusinessFilter
{
    public class StockPriceSupplyFilterSettingsView : Lanlavik.PV.Core.BusinessFilter.SettingsBaseView<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilterSettings>
    {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilterSettings, StockPriceSupplyFilterSettingsView> StockPriceSupplyFilterSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilterSettings, StockPriceSupplyFilterSettingsView>();
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilterSettings, StockPriceSupplyFilterSettingsView, System.Nullable<bool>> IsOnlySupplyUsedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilterSettings, StockPriceSupplyFilterSettingsView, System.Nullable<bool>>("IsOnlySupplyUsed");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsOnlySupplyUsed
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(IsOnlySupplyUsedProperty);
            }
            set
            {
                this.SetValue(IsOnlySupplyUsedProperty, value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilterSettings, StockPriceSupplyFilterSettingsView, int> SupplyKindsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.Supply.StockPriceSupplyFilterSettings, StockPriceSupplyFilterSettingsView, int>("SupplyKinds");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<int> SupplyKinds
        {
            get
            {
                return this.GetValue<System.Collections.Generic.IList<int>>(SupplyKindsProperty);
            }
            set
            {
                this.SetValue(SupplyKindsProperty, value);
            }
        }
    }
}
