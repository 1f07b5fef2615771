/*
 * Exposes the Id, ThirdId and IsHighlightedDatas members of a Common.Settings.FertiDomainSettings
 * entity as typed properties on a view. SettingsId comes from SettingsBaseView. Each member has a
 * public static descriptor built once per class and named with the member's string. The instance
 * getter and setter pass that descriptor to the inherited GetValue or SetValue, so this class
 * keeps no per-instance field of its own. FertiSettingsView reaches an instance of this view
 * through its FertiDomainSettings reference.
 */
using System;
#region Translate Usings

#endregion
namespace Lanlavik.PV.Core.Settings.InputFertiSettings
{
    #region Entity FertiDomainSettingsView

    #region Summary
    /// <summary>
    /// Représente le FertiDomainSettingsView
    /// </summary>
    #endregion
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class FertiDomainSettingsView : SettingsBaseView<Common.Settings.FertiDomainSettings>
    {

        #region Constructors

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="global::Lanlavik.PV.Core.Settings.InputFertiSettings.FertiDomainSettingsView"/>.
        /// </summary>
        public FertiDomainSettingsView() : 
                base()
        {
        }
        #endregion Constructors
        #region FertiDomainSettings Properties Static Accessors

        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance FertiDomainSettingsView</summary>
        /// <value>Descripteur de propriété de la propriété FertiDomainSettingsView</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Common.Settings.FertiDomainSettings, FertiDomainSettingsView> FertiDomainSettingsViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Common.Settings.FertiDomainSettings, FertiDomainSettingsView>();
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance Id</summary>
        /// <value>Descripteur de propriété de la propriété Id</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Common.Settings.FertiDomainSettings, FertiDomainSettingsView, global::System.Guid> IdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Common.Settings.FertiDomainSettings, FertiDomainSettingsView, global::System.Guid>("Id");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance ThirdId</summary>
        /// <value>Descripteur de propriété de la propriété ThirdId</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Common.Settings.FertiDomainSettings, FertiDomainSettingsView, global::System.Guid> ThirdIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Common.Settings.FertiDomainSettings, FertiDomainSettingsView, global::System.Guid>("ThirdId");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsHighlightedDatas</summary>
        /// <value>Descripteur de propriété de la propriété IsHighlightedDatas</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Common.Settings.FertiDomainSettings, FertiDomainSettingsView, global::System.Nullable<bool>> IsHighlightedDatasProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Common.Settings.FertiDomainSettings, FertiDomainSettingsView, global::System.Nullable<bool>>("IsHighlightedDatas");
        #endregion FertiDomainSettings Properties Static Accessors

        #region FertiDomainSettings Properties Instance Accessors

        #region Summary
        /// <summary>Id</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid Id
        {
            // The getter reads no field of this class; the value comes from the base class, looked
            // up by the descriptor named "Id".
            get
            {
                // The type argument Guid matches the third type parameter of IdProperty, so no
                // cast or conversion happens here.
                return base.GetValue<global::System.Guid>(IdProperty);
            }
            // The setter applies no check, so any Guid, Guid.Empty included, is handed to the base
            // class as given.
            set
            {
                // The setter uses the same descriptor as the getter, so a value written here is
                // the one the getter later reads through IdProperty.
                base.SetValue<global::System.Guid>(IdProperty, value);
            }
        }
        #region Summary
        /// <summary>ThirdId</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid ThirdId
        {
            // ThirdId follows the same pattern as Id, but through its own descriptor named
            // "ThirdId", so the two Guids are stored independently.
            get
            {
                return base.GetValue<global::System.Guid>(ThirdIdProperty);
            }
            set
            {
                // Writes go through ThirdIdProperty; this view does not link the value to any
                // other property.
                base.SetValue<global::System.Guid>(ThirdIdProperty, value);
            }
        }
        #region Summary
        /// <summary>IsHighlightedDatas</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<bool> IsHighlightedDatas
        {
            // The type is Nullable<bool>, so three states exist: true, false and null. The getter
            // returns null as is and does not turn it into false.
            get
            {
                return base.GetValue<global::System.Nullable<bool>>(IsHighlightedDatasProperty);
            }
            // Assigning null is accepted and passed through, which is how the value is set back to
            // the unset state.
            set
            {
                // Uses IsHighlightedDatasProperty, the descriptor the getter reads, so reads and
                // writes address one stored value.
                base.SetValue<global::System.Nullable<bool>>(IsHighlightedDatasProperty, value);
            }
        }
        #endregion FertiDomainSettings Properties Instance Accessors
    }
    #endregion Entity FertiDomainSettingsView
}
