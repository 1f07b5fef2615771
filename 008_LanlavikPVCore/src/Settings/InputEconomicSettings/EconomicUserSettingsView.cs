namespace Lanlavik.PV.Core.Settings.InputEconomicSettings
{
    public class EconomicUserSettingsView : SettingsBaseView<Lanlavik.PV.Common.Settings.EconomicUserSettings>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.EconomicUserSettings, EconomicUserSettingsView> EconomicUserSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.EconomicUserSettings, EconomicUserSettingsView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.EconomicUserSettings, EconomicUserSettingsView, System.Guid> ThirdIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.EconomicUserSettings, EconomicUserSettingsView, System.Guid>("ThirdId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.EconomicUserSettings, EconomicUserSettingsView, System.Nullable<int>> SupplyCostKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.EconomicUserSettings, EconomicUserSettingsView, System.Nullable<int>>("SupplyCostKindId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.EconomicUserSettings, EconomicUserSettingsView, System.Nullable<short>> HarvestPriceKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.EconomicUserSettings, EconomicUserSettingsView, System.Nullable<short>>("HarvestPriceKindId");

        public EconomicUserSettingsView()
        {
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThirdId
        {
            get
            {
                return this.GetValue<System.Guid>(EconomicUserSettingsView.ThirdIdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(EconomicUserSettingsView.ThirdIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> SupplyCostKindId
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(EconomicUserSettingsView.SupplyCostKindIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<int>>(EconomicUserSettingsView.SupplyCostKindIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> HarvestPriceKindId
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(EconomicUserSettingsView.HarvestPriceKindIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(EconomicUserSettingsView.HarvestPriceKindIdProperty, value);
            }
        }
    }
}

namespace Lanlavik.PV.Core.Settings.InputEconomicSettings
{
    public class SettingsBaseView<T> : Lanlavik.Windows.Data.EntityViewBase<T>
        where T : Lanlavik.PV.Common.Settings.SettingsBase
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<T, SettingsBaseView<T>>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<T, SettingsBaseView<T>, System.Guid> SettingsIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<T, SettingsBaseView<T>, System.Guid>("SettingsId");

        public SettingsBaseView()
        {
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SettingsId
        {
            get
            {
                return this.GetValue<System.Guid>(SettingsBaseView<T>.SettingsIdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(SettingsBaseView<T>.SettingsIdProperty, value);
            }
        }
    }
}
