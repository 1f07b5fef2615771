/*
 * Wraps a Common.Settings.FertiSettings entity in a view whose only own member is the
 * FertiDomainSettings reference, exposed as a FertiDomainSettingsView. The static
 * EntityReferenceProperty descriptor ties four types together under the name
 * "FertiDomainSettings": the entity type, this view, the referenced entity type and its view type.
 * The instance property asks the inherited GetValue for the nested view through that descriptor.
 * SettingsId is inherited from SettingsBaseView.
 */
#region Translate Usings

#endregion
namespace Lanlavik.PV.Core.Settings.InputFertiSettings
{
    #region Entity FertiSettingsView

    #region Summary
    /// <summary>
    /// Représente le FertiSettingsView
    /// </summary>
    #endregion
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class FertiSettingsView : SettingsBaseView<Common.Settings.FertiSettings>
    {

        #region Constructors

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="global::Lanlavik.PV.Core.Settings.InputFertiSettings.FertiSettingsView"/>.
        /// </summary>
        public FertiSettingsView() : 
                base()
        {
        }
        #endregion Constructors
        #region FertiSettings Properties Static Accessors

        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance FertiSettingsView</summary>
        /// <value>Descripteur de propriété de la propriété FertiSettingsView</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Common.Settings.FertiSettings, FertiSettingsView> FertiSettingsViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Common.Settings.FertiSettings, FertiSettingsView>();
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance FertiDomainSettings</summary>
        /// <value>Descripteur de propriété de la propriété FertiDomainSettings</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Common.Settings.FertiSettings, FertiSettingsView, Common.Settings.FertiDomainSettings, Lanlavik.PV.Core.Settings.InputFertiSettings.FertiDomainSettingsView> FertiDomainSettingsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Common.Settings.FertiSettings, FertiSettingsView, Common.Settings.FertiDomainSettings, Lanlavik.PV.Core.Settings.InputFertiSettings.FertiDomainSettingsView>("FertiDomainSettings");
        #endregion FertiSettings Properties Static Accessors

        #region FertiSettings Properties Instance Accessors

        #region Summary
        /// <summary>FertiDomainSettings</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FertiDomainSettingsView FertiDomainSettings
        {
            // Only a getter is declared, so the referenced settings cannot be replaced through
            // this view. Callers change the nested data by setting properties on the returned
            // FertiDomainSettingsView.
            get
            {
                // The type argument is the view type, FertiDomainSettingsView, not the entity
                // type. What comes back is therefore the nested view bound through
                // FertiDomainSettingsProperty.
                return base.GetValue<FertiDomainSettingsView>(FertiDomainSettingsProperty);
            }
        }
        #endregion FertiSettings Properties Instance Accessors
    }
    #endregion Entity FertiSettingsView
}
