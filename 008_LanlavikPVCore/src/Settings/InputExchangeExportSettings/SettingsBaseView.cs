namespace Lanlavik.PV.Core.Settings.InputExchangeExportSettings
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
