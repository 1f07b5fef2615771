#pragma warning restore 105

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    #region Class FertiCeilingCropGroupView

    /// <summary>
    /// Entity view FertiCeilingCropGroupView.
    /// </summary>
    public class FertiCeilingCropGroupView : EntityViewBase<FertiCeilingCropGroup>
    {
        /// <summary>
        /// Property descriptor for the CropValueRightType input view method of the FertiCeilingCropGroupView class.
        /// </summary>
        public static readonly ViewValueProperty<FertiCeilingCropGroupView, RightType> CropValueRightTypeProperty = new ViewValueProperty<FertiCeilingCropGroupView, RightType>(nameof(CropValueRightType));

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView> FertiCeilingCropGroupViewInstance = new EntityInstanceProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, Guid> IdProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, string> NameProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, Guid> CropIdsProperty = new EntityListPrimitiveProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, Guid>("CropIds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?> MineralNProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?>("MineralN");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?> MineralPProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?>("MineralP");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?> MineralKProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?>("MineralK");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?> OrganicNProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?>("OrganicN");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?> OrganicPProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?>("OrganicP");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?> OrganicKProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?>("OrganicK");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?> TotalNProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?>("TotalN");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?> TotalPProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?>("TotalP");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?> TotalKProperty = new EntityValueProperty<FertiCeilingCropGroup, FertiCeilingCropGroupView, int?>("TotalK");

        static FertiCeilingCropGroupView()
        {
            NameProperty.MaxLength = InputFertiCeilingModule.FertiCeilingCropGroupNameMaxLength;
        }

        public FertiCeilingCropGroupView()
        {
            FertiCeilingCropGroupViewInstance.Initialized += FertiCeilingCropGroupViewInstance_Initialized;
            FertiCeilingCropGroupViewInstance.SetDefaultValues += FertiCeilingCropGroupViewInstance_SetDefaultValues;
            CropIdsProperty.ItemsChanged += CropIdsProperty_ItemsChanged;
        }

        private void FertiCeilingCropGroupViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<FertiCeilingCropGroup, FertiCeilingCropGroupView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.Reset)
                return;

            UpdateRightTypes();
        }

        private void FertiCeilingCropGroupViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<FertiCeilingCropGroup, FertiCeilingCropGroupView> e)
        {
            FertiCeilingRule.InitializeFertiCeilingCropGroupDefaultValues(e.NewEntity);
        }

        private void CropIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<Guid> e)
        {
            UpdateRightTypes();
        }

        internal void UpdateRightTypes()
        {
            FertiCeilingView fertiCeilingView = (FertiCeilingView)ParentView;

            if ((CropIds == null || CropIds.Count == 0) && fertiCeilingView?.IsCropCeiling == 1)
                CropValueRightType = RightType.Visibility;
            else
                CropValueRightType = RightType.Write;
        }

        /// <summary>
        /// CropValueRightType input view method of the FertiCeilingCropGroupView class.
        /// </summary>
        public RightType CropValueRightType
        {
            get => GetValue(CropValueRightTypeProperty);
            set => SetValue(CropValueRightTypeProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get => GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get => GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<Guid> CropIds
        {
            get => GetValue(CropIdsProperty);
            set => SetValue(CropIdsProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? MineralN
        {
            get => GetValue(MineralNProperty);
            set => SetValue(MineralNProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? MineralP
        {
            get => GetValue(MineralPProperty);
            set => SetValue(MineralPProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? MineralK
        {
            get => GetValue(MineralKProperty);
            set => SetValue(MineralKProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? OrganicN
        {
            get => GetValue(OrganicNProperty);
            set => SetValue(OrganicNProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? OrganicP
        {
            get => GetValue(OrganicPProperty);
            set => SetValue(OrganicPProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? OrganicK
        {
            get => GetValue(OrganicKProperty);
            set => SetValue(OrganicKProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? TotalN
        {
            get => GetValue(TotalNProperty);
            set => SetValue(TotalNProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? TotalP
        {
            get => GetValue(TotalPProperty);
            set => SetValue(TotalPProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? TotalK
        {
            get => GetValue(TotalKProperty);
            set => SetValue(TotalKProperty, value);
        }
    }

    #endregion
}
