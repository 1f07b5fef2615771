using System;
#region Translate Usings

#endregion
namespace Lanlavik.PV.Core.Settings.InputFieldSettings
{
    #region Entity SettingsBaseView

    #region Summary
    /// <summary>
    /// Représente le SettingsBaseView
    /// </summary>
    #endregion
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class SettingsBaseView<T> : global::Lanlavik.Windows.Data.EntityViewBase<T> where T : Common.Settings.SettingsBase
    {

        #region Constructors

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="global::Lanlavik.PV.Core.Settings.InputFieldSettings.SettingsBaseView"/>.
        /// </summary>
        public SettingsBaseView() : 
                base()
        {
        }
        #endregion Constructors
        #region SettingsBase Properties Static Accessors

        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance SettingsBaseView</summary>
        /// <value>Descripteur de propriété de la propriété SettingsBaseView</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<T, SettingsBaseView<T>>();
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance SettingsId</summary>
        /// <value>Descripteur de propriété de la propriété SettingsId</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<T, SettingsBaseView<T>, global::System.Guid> SettingsIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<T, SettingsBaseView<T>, global::System.Guid>("SettingsId");
        #endregion SettingsBase Properties Static Accessors

        #region SettingsBase Properties Instance Accessors

        #region Summary
        /// <summary>SettingsId</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid SettingsId
        {
            // Identifier shared by every settings view through the SettingsBase constraint on T.
            get
            {
                return base.GetValue<global::System.Guid>(SettingsIdProperty);
            }
            // Writes through the descriptor registered under the name "SettingsId", so that string
            // must match the SettingsBase member name.
            set
            {
                base.SetValue<global::System.Guid>(SettingsIdProperty, value);
            }
        }
        #endregion SettingsBase Properties Instance Accessors
    }
    #endregion Entity SettingsBaseView
}
