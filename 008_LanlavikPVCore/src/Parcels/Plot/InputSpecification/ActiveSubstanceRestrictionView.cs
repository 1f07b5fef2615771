using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    /// <summary>
    /// Application layer view for <see cref="ActiveSubstanceRestriction"/> entities
    /// </summary>
    [EntityClass(typeof(ActiveSubstanceRestriction))]
    public class ActiveSubstanceRestrictionView :
        EntityViewBase<ActiveSubstanceRestriction>
    {
        #region Properties

        #region EntityInstanceProperties
        /// <summary>
        /// The <see cref="ActiveSubstanceRestriction"/> entity property representing the whole view.
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView> ActiveSubstanceRestrictionViewInstance 
            = new EntityInstanceProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView>();
        #endregion

        #region EntityValueProperties
        /// <summary>
        /// Represents the <see cref="Id"/> property in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, Guid> IdProperty =
            new EntityValueProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, Guid>("Id");

        /// <summary>
        /// Represents the <see cref="SpecificationId"/> property in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, Guid> SpecificationIdProperty =
            new EntityValueProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, Guid>("SpecificationId");

        /// <summary>
        /// Represents the <see cref="CropId"/> property in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, Guid> CropIdProperty =
            new EntityValueProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, Guid>("CropId");

        /// <summary>
        /// Represents the <see cref="ActiveSubstanceIds"/> list in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, Guid> ActiveSubstanceIdsProperty =
            new EntityListPrimitiveProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, Guid>("ActiveSubstanceIds");

        /// <summary>
        /// Represents the <see cref="ActiveSubstanceNames"/> property in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, string> ActiveSubstanceNamesProperty =
            new EntityValueProperty<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView, string>("ActiveSubstanceNames");
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public ActiveSubstanceRestrictionView()
        {
            ActiveSubstanceRestrictionViewInstance.SetDefaultValues += ActiveSubstanceRestrictionViewInstance_SetDefaultValues;
            ActiveSubstanceRestrictionViewInstance.Validating += ActiveSubstanceRestrictionViewInstance_Validating;
        }
        #endregion

        #region Events handlers
        /// <summary>
        /// Handles the <see cref="EntityInstanceProperty{TEntity, TView}.Validating"/> event of the <see cref="ActiveSubstanceRestriction"/> associated with this view.
        /// It is used to check that the selected active substances are consistent, once <see cref="ActiveSubstanceRestriction.CropId"/> is defined.<para/>
        /// <seealso cref="ActiveSubstanceRestrictionViewInstance"/>
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="e">Generic parameter</param>
        void ActiveSubstanceRestrictionViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView> e)
        {
            if (!GuidHelper.IsNullOrEmpty(e.EntityView.UpdatingEntity.CropId))
            {
                e.BusinessResult.Merge(ActiveSubstanceRestrictionRule.CheckActiveSubstance(e.EntityView.UpdatingEntity));
            }
        }

        /// <summary>
        /// Handles the <see cref="EntityInstanceProperty{TEntity, TView}.SetDefaultValues"/> event of the <see cref="ActiveSubstanceRestriction"/> 
        /// associated with this view.
        /// It is used to initialise default values with the identifier of the parent specification.
        /// <seealso cref="ActiveSubstanceRestrictionViewInstance"/>
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="e">Generic parameter</param>
        void ActiveSubstanceRestrictionViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView> e)
        {
            Guid specificationId = (e.EntityView.ParentView as SpecificationView).Id;
            ActiveSubstanceRestrictionRule.InitializeActiveSubstanceRestrictionDefaultValues(e.NewEntity, specificationId);
        }
        #endregion

        #region Properties

        #region ValueProperties
        #region Id GetSet
        /// <summary>
        /// <inheritdoc cref="ActiveSubstanceRestriction.Id"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return this.GetValue<Guid>(IdProperty); }
            set { this.SetValue<Guid>(IdProperty, value); }
        }
        #endregion

        #region SpecificationId GetSet
        /// <summary>
        /// <inheritdoc cref="ActiveSubstanceRestriction.SpecificationId"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SpecificationId
        {
            get { return this.GetValue<Guid>(SpecificationIdProperty); }
            set { this.SetValue<Guid>(SpecificationIdProperty, value); }
        }
        #endregion

        #region CropId GetSet
        /// <summary>
        /// <inheritdoc cref="ActiveSubstanceRestriction.CropId"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid CropId
        {
            get { return this.GetValue<Guid>(CropIdProperty); }
            set { this.SetValue<Guid>(CropIdProperty, value); }
        }
        #endregion

        #region ActiveSubstanceIds GetSet
        /// <summary>
        /// <inheritdoc cref="ActiveSubstanceRestriction.ActiveSubstanceIds"/>
        /// </summary>
        [CodeDom.CodeProperty(SetterAccessibility = CodeDom.MethodAccessibilityKind.None)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<Guid> ActiveSubstanceIds
        {
            get { return this.GetValue<System.Collections.Generic.IList<Guid>>(ActiveSubstanceIdsProperty); }
            set { this.SetValue<System.Collections.Generic.IList<Guid>>(ActiveSubstanceIdsProperty, value); }
        }
        #endregion

        #region ActiveSubstanceNames GetSet
        /// <summary>
        /// <inheritdoc cref="ActiveSubstanceRestriction.ActiveSubstanceNames"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ActiveSubstanceNames
        {
            get { return this.GetValue<string>(ActiveSubstanceNamesProperty); }
            set { this.SetValue<string>(ActiveSubstanceNamesProperty, value); }
        }
        #endregion
        #endregion

        #region Rights
        /// <summary>
        /// Rights to search for actives substances
        /// </summary>
        [DependOn("CropId")]
        public RightType SearchButtonRightType => GuidHelper.IsNullOrEmpty(CropId) ? RightType.None : RightType.Use;
        #endregion
        #endregion
    }
}
