using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputPrintingSettings
{
    /// <summary>Entity view object repesenting the entity <see cref="SettingsBase"/>.
    /// </summary>
    /// <typeparam name="T">The type of the entity source.</typeparam>
    public class SettingsBaseView<T> : EntityViewBase<T>
        where T : SettingsBase
    {


        /// <summary>Get or set the "SettingsId" value of the <see cref="SettingsBase"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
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

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsBaseView{T}"/> class.
        /// </summary>
        public SettingsBaseView()
        {
        }


        /// <summary>Represent the actual instance of the entity object wrapped
        /// by this entity view object.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new EntityInstanceProperty<T, SettingsBaseView<T>>();


        /// <summary>Identify the <see cref="SettingsBaseView{T}.SettingsId"/> property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, SettingsBaseView<T>, System.Guid> SettingsIdProperty = new EntityValueProperty<T, SettingsBaseView<T>, System.Guid>("SettingsId");
    }
}
