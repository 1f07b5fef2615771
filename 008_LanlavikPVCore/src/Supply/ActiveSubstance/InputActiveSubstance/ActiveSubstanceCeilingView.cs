#pragma warning disable CS0436 // Le type 'XX' en conflit avec le type importé 'XX' du fichier de métadonnées 'YY'. Utilisation du type défini dans le code source.
//
// Le code suivant a été généré par une boîte à outils.
// Les modifications apportées peuvent entraîner un comportement incorrect et seront perdues si
// le code est régénéré.

using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System.Windows.Controls.Primitives;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.UIContracts.Menus;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance.InputActiveSubstance
{
    public class ActiveSubstanceCeilingView : EntityViewBase<ActiveSubstanceCeiling>
    {
        #region Generated code

        /// <summary>
        /// Valeur metier de l'instance du formulaire d'élément
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ActiveSubstanceCeiling, ActiveSubstanceCeilingView> ActiveSubstanceCeilingViewInstance = new EntityInstanceProperty<ActiveSubstanceCeiling, ActiveSubstanceCeilingView>();

        /// <summary>
        /// Definition de la propriété : Id
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceCeiling, ActiveSubstanceCeilingView, System.Guid> IdProperty = new EntityValueProperty<ActiveSubstanceCeiling, ActiveSubstanceCeilingView, System.Guid>("Id");

        /// <summary>
        /// Definition de la propriété : CropId
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceCeiling, ActiveSubstanceCeilingView, System.Nullable<System.Guid>> CropIdProperty = new EntityValueProperty<ActiveSubstanceCeiling, ActiveSubstanceCeilingView, System.Nullable<System.Guid>>("CropId");

        /// <summary>
        /// Definition de la propriété : ApplicationMaxNumber
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceCeiling, ActiveSubstanceCeilingView, System.Nullable<int>> ApplicationMaxNumberProperty = new EntityValueProperty<ActiveSubstanceCeiling, ActiveSubstanceCeilingView, System.Nullable<int>>("ApplicationMaxNumber");

        /// <summary>
        /// Id
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return GetValue<System.Guid>(IdProperty);
            }

            set
            {
                SetValue<System.Guid>(IdProperty, value);
            }
        }

        /// <summary>
        /// Culture
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> CropId
        {
            get
            {
                return GetValue<System.Nullable<System.Guid>>(CropIdProperty);
            }

            set
            {
                SetValue<System.Nullable<System.Guid>>(CropIdProperty, value);
            }
        }

        /// <summary>
        /// Valeur maximale
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ApplicationMaxNumber
        {
            get
            {
                return GetValue<System.Nullable<int>>(ApplicationMaxNumberProperty);
            }

            set
            {
                SetValue<System.Nullable<int>>(ApplicationMaxNumberProperty, value);
            }
        }
        #endregion

        static ActiveSubstanceCeilingView()
        {
            ActiveSubstanceCeilingViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<ActiveSubstanceCeiling, ActiveSubstanceCeilingView>>(ActiveSubstanceCeilingViewInstance_SetDefaultValues);
            ActiveSubstanceCeilingViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<ActiveSubstanceCeiling, ActiveSubstanceCeilingView>>(ActiveSubstanceCeilingViewInstance_Validating);
        }

        private static void ActiveSubstanceCeilingViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ActiveSubstanceCeiling, ActiveSubstanceCeilingView> e)
        {
            // vérifie que les propriétés de l'entité correspondant à ce formulaire contiennent les données requis,
            // avant d'effectuer des actions métiers.
            e.EntityView.CheckBusinessResult(ActiveSubstanceCeilingRule.CheckRequiredFields(e.EntityView.UpdatingEntity, ((ActiveSubstanceView)e.EntityView.ParentView).Entity));
        }

        private static void ActiveSubstanceCeilingViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<ActiveSubstanceCeiling, ActiveSubstanceCeilingView> e)
        {
            ActiveSubstanceCeilingRule.InitializeDefaultValues(e.NewEntity);
        }
    }
}
