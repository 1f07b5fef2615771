using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Import.WizardImport
{
    /// <summary>
    /// Vue spécifique sur la classe [SettingsBase].
    /// </summary>
    public class SettingsBaseView<T> : EntityViewBase<T> where T : SettingsBase
    {
        #region SettingsId

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SettingsId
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

        #region Static elements

        #region SettingsBaseViewInstance

        /// <summary>
        /// Propriété statique de l'entité actuellement instanciée
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance
            = new EntityInstanceProperty<T, SettingsBaseView<T>>();

        #endregion
        #region SettingsId

        /// <summary>
        /// Propriété statique représentant la propriété SettingsId
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, SettingsBaseView<T>, Guid> SettingsIdProperty
            = new EntityValueProperty<T, SettingsBaseView<T>, Guid>("SettingsId");

        #endregion

        #endregion
    }
}
