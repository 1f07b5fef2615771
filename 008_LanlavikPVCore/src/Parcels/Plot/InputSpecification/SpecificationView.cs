using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
	/// <summary>
	/// Application layer view for <see cref="Specification"/> entities
	/// </summary>
	[EntityClass(typeof(Specification))]
	public class SpecificationView :
		EntityViewBase<Specification>
	{
		#region Properties

		#region EntityInstanceProperties
		/// <summary>
		/// The <see cref="Specification"/> entity property representing the whole view.
		/// </summary>
		[CodeDom.CodeProperty]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Specification, SpecificationView> SpecificationViewInstance 
			= new EntityInstanceProperty<Specification, SpecificationView>();
		#endregion
		
		#region EntityValueProperties
		/// <summary>
		/// Represents the <see cref="Id"/> property in the entity
		/// </summary>
		[CodeDom.CodeProperty]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Specification, SpecificationView, Guid> IdProperty =
			new EntityValueProperty<Specification, SpecificationView, Guid>("Id");
		
		/// <summary>
		/// Represents the <see cref="Name"/> property in the entity
		/// </summary>
		[CodeDom.CodeProperty]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Specification, SpecificationView, string> NameProperty =
			new EntityValueProperty<Specification, SpecificationView, string>("Name");
		
		/// <summary>
		/// Represents the <see cref="IsVisible"/> property in the entity
		/// </summary>
		[CodeDom.CodeProperty]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Specification, SpecificationView, Nullable<bool>> IsVisibleProperty =
			new EntityValueProperty<Specification, SpecificationView, Nullable<bool>>("IsVisible");
		
		/// <summary>
		/// Represents the <see cref="CompanyId"/> property in the entity
		/// </summary>
		[CodeDom.CodeProperty]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Specification, SpecificationView, Nullable<Guid>> CompanyIdProperty =
			new EntityValueProperty<Specification, SpecificationView, Nullable<Guid>>("CompanyId");
		
		  /// <summary>
		  /// Represents the <see cref="SpecificationParcelCreateMode"/> property in the entity
		  /// </summary>
		  [CodeDom.CodeProperty]
		  [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		  public static readonly EntityValueProperty<Specification, SpecificationView, SpecificationParcelCreateMode> SpecificationParcelCreateModeProperty =
			  new EntityValueProperty<Specification, SpecificationView, SpecificationParcelCreateMode>("SpecificationParcelCreateMode");
		#endregion
		
		#region EntityReferenceProperties
		/// <summary>
		/// Represents the <see cref="FertiCeiling"/> entity reference in the entity
		/// </summary>
		[CodeDom.CodeProperty]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Specification, SpecificationView, FertiCeiling, FertiCeilingView> FertiCeilingProperty =
			new EntityReferenceProperty<Specification, SpecificationView, FertiCeiling, FertiCeilingView>("FertiCeiling");
		#endregion
		
		#region EntityListProperties
		/// <summary>
		/// Represents the <see cref="ActiveSubstanceRestrictions"/> list in the entity
		/// </summary>
		[CodeDom.CodeProperty]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Specification, SpecificationView, ActiveSubstanceRestriction, ActiveSubstanceRestrictionView> ActiveSubstanceRestrictionsProperty = 
			new EntityListProperty<Specification, SpecificationView, ActiveSubstanceRestriction, ActiveSubstanceRestrictionView>("ActiveSubstanceRestrictions");
		#endregion

        #region Offer context
        /// <summary>
        /// Represents the <see cref="SubscriptionId"/> property in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Specification, SpecificationView, Nullable<Guid>> SubscriptionIdProperty = 
            new EntityValueProperty<Specification, SpecificationView, Nullable<Guid>>("SubscriptionId");

        /// <summary>
        /// Represents the <see cref="SubscriptionCode"/> property in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Specification, SpecificationView, string> SubscriptionCodeProperty =
            new EntityValueProperty<Specification, SpecificationView, string>("SubscriptionCode");
        #endregion

        /// <summary>
        /// Represents the <see cref="CollabPlatform"/> entity reference in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Specification, SpecificationView, CollabPlatform, CollabPlatformView> CollabPlatformProperty =
			new EntityReferenceProperty<Specification, SpecificationView, CollabPlatform, CollabPlatformView>("CollabPlatform");
        
        /// <summary>
        /// Represents the <see cref="ConsentedFarmGroupIds"/> list in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<Specification, SpecificationView, Guid> ConsentedFarmGroupIdsProperty =
            new EntityListPrimitiveProperty<Specification, SpecificationView, Guid>("ConsentedFarmGroupIds");

        /// <summary>
        /// Represents the <see cref="PlatformLinkingUTCDate"/> property in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Specification, SpecificationView, Nullable<DateTime>> PlatformLinkingUTCDateProperty =
            new EntityValueProperty<Specification, SpecificationView, Nullable<DateTime>>("PlatformLinkingUTCDate");

        /// <summary>
        /// Represents the <see cref="ExcludedCrops"/> list in the entity
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Specification, SpecificationView, ExcludedCrop, ExcludedCropView> ExcludedCropsProperty =
            new EntityListProperty<Specification, SpecificationView, ExcludedCrop, ExcludedCropView>("ExcludedCrops");

        static SpecificationView()
        {
			((ValuePropertyDescriptor<Specification, SpecificationView, string>)NameProperty).MaxLength = 35;
		}
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public SpecificationView()
		{
			SpecificationViewInstance.SetDefaultValues += SpecificationViewInstance_SetDefaultValues;
			SpecificationViewInstance.Validating += SpecificationViewInstance_Validating;
		}
        #endregion

        #region Events handlers
        /// <summary>
        /// Handles the <see cref="EntityInstanceProperty{TEntity, TView}.Validating"/> event of the <see cref="Specification"/> associated with this view.
        /// It is used to check the Specification being updated.<para/>
        /// Use SpecificationRule.CheckSpecification.<para/>
        /// <seealso cref="SpecificationViewInstance"/>
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="e">Generic parameter</param>
        void SpecificationViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Specification, SpecificationView> e)
        {
            CheckBusinessResult(SpecificationRule.CheckSpecification(e.EntityView.UpdatingEntity));
        }

        /// <summary>
        /// Handles the <see cref="EntityInstanceProperty{TEntity, TView}.SetDefaultValues"/> event of the <see cref="Specification"/> associated with this view.
        /// It is used to initialise default value for a defining Specification.<para/>
        /// Use SpecificationRule.InitializeSpecificationDefaultValues.<para/>
        /// <seealso cref="SpecificationViewInstance"/>
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="e">Generic parameter</param>
        void SpecificationViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Specification, SpecificationView> e)
        {
            List<Guid> tabCompanyIds = ((InputSpecificationModule)e.EntityView.Module).DefaultFilter.CompanyIds;
            SpecificationRule.InitializeSpecificationDefaultValues(e.NewEntity, tabCompanyIds);
        }
        #endregion

        #region Rights
        /// <summary>
        /// Rights to edit company
        /// </summary>
        public RightType CanEditCompany => IsAdding ? RightType.Use : RightType.Read;
        #endregion

        #region Texts
        /// <summary>
        /// Text for information.
        /// </summary>
        public string CollabPlatformSpecificationText =>
            ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputSpecification.InputSpecificationForm.SpecificationCollabPlatformInfo", Name);
        #endregion

        #region Properties

        #region ValueProperties
        #region Id GetSet
        /// <summary>
        /// <inheritdoc cref="Specification.Id"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return this.GetValue<Guid>(IdProperty); }
            set { this.SetValue<Guid>(IdProperty, value); }
        }
        #endregion
        
        #region Name GetSet
        /// <summary>
        /// <inheritdoc cref="Specification.Name"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return this.GetValue<string>(NameProperty); }
            set { this.SetValue<string>(NameProperty, value); }
        }
        #endregion
        
        #region IsVisible GetSet
        /// <summary>
        /// <inheritdoc cref="Specification.IsVisible"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsVisible
        {
            get { return this.GetValue<Nullable<bool>>(IsVisibleProperty); }
            set { this.SetValue<Nullable<bool>>(IsVisibleProperty, value); }
        }
        #endregion
        
        #region CompanyId GetSet
        /// <summary>
        /// <inheritdoc cref="Specification.CompanyId"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> CompanyId
        {
            get { return this.GetValue<Nullable<Guid>>(CompanyIdProperty); }
            set { this.SetValue<Nullable<Guid>>(CompanyIdProperty, value); }
        }
        #endregion
        
          #region SpecificationParcelCreateMode GetSet
          /// <summary>
          /// <inheritdoc cref="Specification.SpecificationParcelCreateMode"/>
          /// </summary>
          [CodeDom.CodeProperty]
          [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
          public SpecificationParcelCreateMode SpecificationParcelCreateMode
          {
              get { return this.GetValue<SpecificationParcelCreateMode>(SpecificationParcelCreateModeProperty); }
              set { this.SetValue<SpecificationParcelCreateMode>(SpecificationParcelCreateModeProperty, value); }
          }
          #endregion
        #endregion
        
        #region EntityReferenceGetter
        /// <summary>
        /// Gets the more specific view for the <see cref="Specification.FertiCeiling"/> entity reference associated with this entity.
        /// <seealso cref="Specification.FertiCeiling"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FertiCeilingView FertiCeiling
        {
            get { return this.GetValue<FertiCeilingView>(FertiCeilingProperty); }
        }
        #endregion
        
        #region EntityListGetter
        /// <summary>
        /// Gets the list of <see cref="ActiveSubstanceRestrictionView"/> associated with this entity.
        /// <seealso cref="Specification.ActiveSubstanceRestrictions"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ActiveSubstanceRestrictionView> ActiveSubstanceRestrictions
        {
            get { return this.GetValue<ListView<ActiveSubstanceRestrictionView>>(ActiveSubstanceRestrictionsProperty); }
        }
        #endregion

        #region Offer context
        #region SubscriptionId GetSet
        /// <summary>
        /// <inheritdoc cref="Specification.SubscriptionId"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Guid> SubscriptionId
        {
            get { return this.GetValue<Nullable<Guid>>(SubscriptionIdProperty); }
            set { this.SetValue<Nullable<Guid>>(SubscriptionIdProperty, value); }
        }
        #endregion

        #region SubscriptionCode GetSet
        /// <summary>
        /// <inheritdoc cref="Specification.SubscriptionCode"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SubscriptionCode
        {
            get { return this.GetValue<string>(SubscriptionCodeProperty); }
            set { this.SetValue<string>(SubscriptionCodeProperty, value); }
        }
        #endregion
        #endregion

        #region CollabPlatform
        /// <summary>
        /// Gets the more specific view for the <see cref="Specification.CollabPlatform"/> entity reference associated with this entity.
        /// <seealso cref="Specification.CollabPlatform"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public CollabPlatformView CollabPlatform
        {
            get { return this.GetValue<CollabPlatformView>(CollabPlatformProperty); }
        }
        #endregion

        #region ConsentedFarmGroupIds GetSet
        /// <summary>
        /// <inheritdoc cref="Specification.ConsentedFarmGroupIds"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<Guid> ConsentedFarmGroupIds
        {
            get { return this.GetValue<System.Collections.Generic.IList<Guid>>(ConsentedFarmGroupIdsProperty); }
            set { this.SetValue<System.Collections.Generic.IList<Guid>>(ConsentedFarmGroupIdsProperty, value); }
        }
        #endregion
        #region PlatformLinkingUTCDate GetSet
        /// <summary>
        /// <inheritdoc cref="Specification.PlatformLinkingUTCDate"/>
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<DateTime> PlatformLinkingUTCDate
        {
            get { return this.GetValue<Nullable<DateTime>>(PlatformLinkingUTCDateProperty); }
            set { this.SetValue<Nullable<DateTime>>(PlatformLinkingUTCDateProperty, value); }
        }
        #endregion

        #region ExcludedCrops
        /// <summary>
        /// Gets the list of <see cref="ExcludedCropView"/> associated with this entity.
        /// </summary>
        [CodeDom.CodeProperty]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ExcludedCropView> ExcludedCrops
        {
            get { return this.GetValue<ListView<ExcludedCropView>>(ExcludedCropsProperty); }
        }
        #endregion
        #endregion
    }
}
