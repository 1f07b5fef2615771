using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputDebugParamsSettings
{
    public class SettingsBaseView<T> : EntityViewBase<T>
        where T:SettingsBase
    {
        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new EntityInstanceProperty<T, SettingsBaseView<T>>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityValueProperty<T, SettingsBaseView<T>, Guid> SettingsIdProperty = new EntityValueProperty<T, SettingsBaseView<T>, global::System.Guid>("SettingsId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid SettingsId
        {
            get
            {
                return GetValue(SettingsIdProperty);
            }
            set
            {
                SetValue(SettingsIdProperty, value);
            }
        }

        #endregion

    }
}
