using System;
using System.CodeDom.Compiler;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using FertilizerEntity = Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer;

namespace Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer
{
    /// <summary>
    /// View of a fertilizer of the fertilizer input: its description, its component data sets (one a harvest year, or a
    /// single one shared by every year) with the one of the harvest year shown, its field-notebook data, and the rights
    /// its detail tabs are shown with.
    /// </summary>
    public class FertilizerView : SupplyView<FertilizerEntity>
    {
        #region Descripteurs de propriétés

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<FertilizerEntity, FertilizerView> FertilizerViewInstance = new EntityInstanceProperty<FertilizerEntity, FertilizerView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<FertilizerEntity, FertilizerView, FertilizerDescription, FertilizerDescriptionView> DescriptionProperty = new EntityReferenceProperty<FertilizerEntity, FertilizerView, FertilizerDescription, FertilizerDescriptionView>("Description");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<FertilizerEntity, FertilizerView, FertilizerComponentDataSet, FertilizerComponentDataSetView> ComponentDataSetsProperty = new EntityListProperty<FertilizerEntity, FertilizerView, FertilizerComponentDataSet, FertilizerComponentDataSetView>("ComponentDataSets");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<FertilizerEntity, FertilizerView, FertilizerCuadernoInfo, FertilizerCuadernoInfoView> CuadernoInfoProperty = new EntityReferenceProperty<FertilizerEntity, FertilizerView, FertilizerCuadernoInfo, FertilizerCuadernoInfoView>("CuadernoInfo");

        /// <summary>
        /// Property descriptor of <see cref="CurrentHarvestYearId"/>.
        /// </summary>
        public static readonly ViewValueProperty<FertilizerEntity, FertilizerView, Guid> CurrentHarvestYearIdProperty = new ViewValueProperty<FertilizerEntity, FertilizerView, Guid>("CurrentHarvestYearId");

        /// <summary>
        /// Property descriptor of <see cref="PreviewHarvestYearId"/>.
        /// </summary>
        public static readonly ViewValueProperty<FertilizerEntity, FertilizerView, Guid> PreviewHarvestYearIdProperty = new ViewValueProperty<FertilizerEntity, FertilizerView, Guid>("PreviewHarvestYearId");

        #endregion

        #region Propriétés

        /// <summary>
        /// The fertilizer's own description (its fertilizing type, nitrogen kind, standardization).
        /// </summary>
        public FertilizerDescriptionView Description => GetValue<FertilizerDescriptionView>(DescriptionProperty);

        /// <summary>
        /// The component data sets of the fertilizer; the current one is the set of <see cref="CurrentHarvestYearId"/>.
        /// </summary>
        public ListView<FertilizerComponentDataSetView> ComponentDataSets => GetValue<ListView<FertilizerComponentDataSetView>>(ComponentDataSetsProperty);

        /// <summary>
        /// The field-notebook data of the fertilizer (its fertilizer material).
        /// </summary>
        public FertilizerCuadernoInfoView CuadernoInfo => GetValue<FertilizerCuadernoInfoView>(CuadernoInfoProperty);

        /// <summary>
        /// The harvest year whose component data set is shown (Guid.Empty: the set shared by every year).
        /// </summary>
        public Guid CurrentHarvestYearId
        {
            get { return GetValue(CurrentHarvestYearIdProperty); }
            set { SetValue(CurrentHarvestYearIdProperty, value); }
        }

        /// <summary>
        /// The harvest year whose component data set is previewed (the stock report passes the sets along again when it
        /// changes).
        /// </summary>
        public Guid PreviewHarvestYearId
        {
            get { return GetValue(PreviewHarvestYearIdProperty); }
            set { SetValue(PreviewHarvestYearIdProperty, value); }
        }

        /// <summary>
        /// The symbol of the unit the components are given in: the component data unit of the fertilizer's supply kind
        /// (one of <see cref="FertilizerComponentDataSetUnit"/>'s names); null while the kind or its unit is unknown.
        /// </summary>
        [DependOn("SupplyDescription.SupplyKindId")]
        public string ComponentDataSetUnitSymbol
        {
            get
            {
                if (Module == null || SupplyDescription?.SupplyKindId == null)
                {
                    return null;
                }
                LookupSupplyKind supplyKind = Module.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntity(SupplyDescription.SupplyKindId.Value);
                if (supplyKind == null)
                {
                    return null;
                }
                LookupUnit unit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(supplyKind.ComponentDataUnitId);
                return unit?.Symbol;
            }
        }

        /// <summary>
        /// The right the component data sets are shown with: read only while the fertilizer is, else editable.
        /// </summary>
        [DependOn("IsReadOnly")]
        public RightType ComponentDataSetRight => IsReadOnly ? RightType.Read : RightType.ReadWrite;

        /// <summary>
        /// The right the fertilizing data of the fertilizer (its fertilizing type) are entered with: read only while the
        /// fertilizer is, else editable.
        /// </summary>
        [DependOn("IsReadOnly")]
        public RightType FertilizingRightType => IsReadOnly ? RightType.Read : RightType.ReadWrite;

        /// <summary>
        /// Whether the fertilizer's supply kind takes a nitrogen fertilizer kind: the kind 7 of the fertilizers, the one
        /// the fertilizing rules ask a nitrogen fertilizer kind of (FertilizingRule.HasNitrogenFertilizerKind).
        /// </summary>
        [DependOn("SupplyDescription.SupplyKindId")]
        public bool HasNitrogenFertilizerKind => SupplyDescription?.SupplyKindId == NitrogenFertilizerKindSupplyKindId;

        /// <summary>
        /// The supply kind of the fertilizers that take a nitrogen fertilizer kind (FertilizingRule.HasNitrogenFertilizerKind).
        /// </summary>
        private const int NitrogenFertilizerKindSupplyKindId = 7;

        #endregion

        #region Méthodes

        /// <summary>
        /// Shows the component data set of <see cref="CurrentHarvestYearId"/> again (else the first one), so that the
        /// editability of its values is read again.
        /// </summary>
        public void RefreshCurrentHarvestYearComponentDataSet()
        {
            ListView<FertilizerComponentDataSetView> componentDataSets = ComponentDataSets;
            if (componentDataSets == null)
            {
                return;
            }
            FertilizerComponentDataSetView current = componentDataSets.FirstOrDefault(item => item.HarvestYearId == CurrentHarvestYearId);
            if (current != null)
            {
                componentDataSets.MoveCurrentTo(current);
            }
            else
            {
                componentDataSets.MoveCurrentToFirst();
            }
            ComponentDataSetsProperty.RaiseProperty(this);
        }

        #endregion
    }
}
