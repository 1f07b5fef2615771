using System;
using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory
{
    /// <summary>
    /// This class represents the input/output description of AnimalCategory
    /// </summary>
    public class AnimalCategoryView : EntityViewBase<Common.List.AnimalCategory.AnimalCategory>
    {
        #region Property descriptors

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView> AnimalCategoryViewInstance = new EntityInstanceProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, Guid> IdProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, string> NameProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, int?> AnimalCategoryKindIdProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, int?>("AnimalCategoryKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, Guid?> NationalIdProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, Guid?>("NationalId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, int?> LivestockKindIdProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, int?>("LivestockKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?> NProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?>("N");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?> NManageableProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?>("NManageable");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?> KProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?>("K");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?> PProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?>("P");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?> LivestockUnitProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?>("LivestockUnit");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, short?> IsNManageableUsedProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, short?>("IsNManageableUsed");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, short?> IsLockedProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, short?>("IsLocked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, short?> IsVisibleProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, short?>("IsVisible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, int?> MilkProductionProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, int?>("MilkProduction");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?> TotalConcentrateProperty = new EntityValueProperty<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, decimal?>("TotalConcentrate");

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether to set the property as read only or not.
        /// </summary>
        [DependOn(nameof(IsLocked))]
        public RightType IsLockedRightType
        {
            get { return this.IsLocked == 0 ? RightType.EnabledWrite : RightType.DisabledWrite; }
        }

        /// <summary>
        /// Gets a value indicating whether to set the property as read only or not.
        /// </summary>
        [DependOn(nameof(NationalId))]
        [DependOn(nameof(IsNManageableUsed))]
        public RightType IsUsedRightType
        {
            get { return this.IsNManageableUsed.HasValue && this.IsNManageableUsed.Value == 1 ? RightType.EnabledWrite : RightType.None; }
        }

        /// <summary>
        /// Gets a value indicating whether to set the property as read only or not.
        /// </summary>
        [DependOn(nameof(NationalId))]
        [DependOn(nameof(IsLocked))]
        public RightType IsLockedAndIsUsedRightType
        {
            get { return this.IsNManageableUsed == 1 ? (this.IsLocked == 0 ? RightType.EnabledWrite : RightType.DisabledWrite) : RightType.None; }
        }

        /// <summary>
        /// Gets a value indicating whether to set the property as read only or not.
        /// </summary>
        [DependOn(nameof(NationalId))]
        public RightType CanLockRightType
        {
            get { return GuidHelper.IsNullOrEmpty(this.NationalId) ? RightType.DisabledWrite : RightType.EnabledWrite; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is referential.
        /// </summary>
        [DependOn(nameof(NationalId))]
        public string ReferentialForeground
        {
            get
            {
                LookupAnimalCategory lookupAnimalCategory = null;
                if (this.NationalId.HasValue)
                {
                    lookupAnimalCategory = this.Module.InstanceFor<LookupAnimalCategoryDataProvider>().GetEntity((Guid)this.NationalId);
                }

                return lookupAnimalCategory != null ? PVLookupHelper.GetForeground(lookupAnimalCategory.IsReferential, lookupAnimalCategory.IsVisible) : "Black";
            }
        }

        /// <summary>
        /// Gets label of the animal category kind.
        /// </summary>
        [DependOn(nameof(AnimalCategoryKindId))]
        public string AnimalCategoryKindLabel
        {
            get
            {
                if (!this.AnimalCategoryKindId.HasValue)
                {
                    return null;
                }

                var animalCategoryKind = Module.InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription).GetEntity((int)this.AnimalCategoryKindId);

                if (animalCategoryKind == null)
                {
                    return null;
                }

                return animalCategoryKind.Name;
            }
        }

        #endregion

        #region Generated properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return this.GetValue<Guid>(IdProperty); }
            set { this.SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return this.GetValue<string>(NameProperty); }
            set { this.SetValue<string>(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? AnimalCategoryKindId
        {
            get { return this.GetValue<int?>(AnimalCategoryKindIdProperty); }
            set { this.SetValue<int?>(AnimalCategoryKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? NationalId
        {
            get { return this.GetValue<Guid?>(NationalIdProperty); }
            set { this.SetValue<Guid?>(NationalIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? LivestockKindId
        {
            get { return this.GetValue<int?>(LivestockKindIdProperty); }
            set { this.SetValue<int?>(LivestockKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? N
        {
            get { return this.GetValue<decimal?>(NProperty); }
            set { this.SetValue<decimal?>(NProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NManageable
        {
            get { return this.GetValue<decimal?>(NManageableProperty); }
            set { this.SetValue<decimal?>(NManageableProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? K
        {
            get { return this.GetValue<decimal?>(KProperty); }
            set { this.SetValue<decimal?>(KProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? P
        {
            get { return this.GetValue<decimal?>(PProperty); }
            set { this.SetValue<decimal?>(PProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? LivestockUnit
        {
            get { return this.GetValue<decimal?>(LivestockUnitProperty); }
            set { this.SetValue<decimal?>(LivestockUnitProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsNManageableUsed
        {
            get { return this.GetValue<short?>(IsNManageableUsedProperty); }
            set { this.SetValue<short?>(IsNManageableUsedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsLocked
        {
            get { return this.GetValue<short?>(IsLockedProperty); }
            set { this.SetValue<short?>(IsLockedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsVisible
        {
            get { return this.GetValue<short?>(IsVisibleProperty); }
            set { this.SetValue<short?>(IsVisibleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? MilkProduction
        {
            get { return this.GetValue<int?>(MilkProductionProperty); }
            set { this.SetValue<int?>(MilkProductionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalConcentrate
        {
            get { return this.GetValue<decimal?>(TotalConcentrateProperty); }
            set { this.SetValue<decimal?>(TotalConcentrateProperty, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor
        /// </summary>
        static AnimalCategoryView()
        {
            AnimalCategoryViewInstance.Validating += AnimalCategoryViewInstance_Validating;
            NameProperty.Changed += NameProperty_Changed;
        }

        #endregion Constructor

        #region Events handlers

        /// <summary>
        /// Handles the Validating event of the EntityInstance for the AnimalCategoryView.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EntityInstancePropertyValidatingEventArgs{AnimalCategory,AnimalCategoryView}" /> instance containing the event data.</param>
        private static void AnimalCategoryViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView> e)
        {
            var businessResult = new BusinessResult();
            new AnimalCategoryRule().CheckRequiredFields(e.EntityView.UpdatingEntity, businessResult);
            if (businessResult.HasViolations())
            {
                e.BusinessResult.Merge(businessResult);
            }
        }

        private static void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.AnimalCategory.AnimalCategory, AnimalCategoryView, string> e)
        {
            if (GuidHelper.IsNullOrEmpty(e.EntityView.NationalId) && string.IsNullOrEmpty(e.OldValue) && !string.IsNullOrEmpty(e.CurrentValue))
            {
                var nationalAnimalCategoryList = e.EntityView.Module.InstanceFor<LookupAnimalCategoryDataProvider>().GetEntity(new LookupAnimalCategoryFilter { LoadingLevel = LoadingLevel.StrictlyMinimal, FilterValue = e.CurrentValue });

                if (nationalAnimalCategoryList != null)
                {
                    e.EntityView.NationalId = nationalAnimalCategoryList.Id;
                }
            }
        }
        #endregion Events handlers
    }
}
