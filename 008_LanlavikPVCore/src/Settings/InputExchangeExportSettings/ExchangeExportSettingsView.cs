namespace Lanlavik.PV.Core.Settings.InputExchangeExportSettings
{
    public class ExchangeExportSettingsView : SettingsBaseView<Lanlavik.PV.Common.Settings.ExchangeExportSettings>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView> ExchangeExportSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView, System.Nullable<short>> IsFarmstarProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView, System.Nullable<short>>("IsFarmstar");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView, System.Nullable<short>> IsAirinovProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView, System.Nullable<short>>("IsAirinov");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView, System.Nullable<short>> IsAbelioProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView, System.Nullable<short>>("IsAbelio");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView, System.Nullable<short>> IsWanakaProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ExchangeExportSettings, ExchangeExportSettingsView, System.Nullable<short>>("IsWanaka");

        public ExchangeExportSettingsView()
        {
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsFarmstar
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(ExchangeExportSettingsView.IsFarmstarProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(ExchangeExportSettingsView.IsFarmstarProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsAirinov
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(ExchangeExportSettingsView.IsAirinovProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(ExchangeExportSettingsView.IsAirinovProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsAbelio
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(ExchangeExportSettingsView.IsAbelioProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(ExchangeExportSettingsView.IsAbelioProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsWanaka
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(ExchangeExportSettingsView.IsWanakaProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(ExchangeExportSettingsView.IsWanakaProperty, value);
            }
        }
    }
}
