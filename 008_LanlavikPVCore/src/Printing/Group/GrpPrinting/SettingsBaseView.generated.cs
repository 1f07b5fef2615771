namespace Lanlavik.PV.Core.Printing.Group.GrpPrinting {
    using System;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;

    public class SettingsBaseView<T> : EntityViewBase<T> where T : SettingsBase {
        
        static SettingsBaseView() {
            SettingsBaseViewInstance = new EntityInstanceProperty<T, SettingsBaseView<T>>();
            SettingsIdProperty = new EntityValueProperty<T, SettingsBaseView<T>, System.Guid>("SettingsId");
        }
        
        #region Properties
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance;
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, SettingsBaseView<T>, System.Guid> SettingsIdProperty;
        #endregion
        
        #region Accessors
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SettingsId {
            get {
                return this.GetValue(SettingsIdProperty);
            }
            set {
                this.SetValue(SettingsIdProperty, value);
            }
        }
        #endregion
    }
}
