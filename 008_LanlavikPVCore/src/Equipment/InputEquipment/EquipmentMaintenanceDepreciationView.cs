/*
 * Wraps one depreciation entry of an equipment maintenance record as an editable view. The entry
 * stores only a nullable HarvestYearCount. HarvestYear follows the parent's HarvestYearId,
 * resolves it through the harvest-year lookup provider and returns that entry's YearId. IsEmpty
 * and Clear treat a missing count as the row's empty state.
 */
using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;
using System.Data;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Markup;
using System.Reflection;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List.HarvestYear;

namespace Lanlavik.PV.Core.Equipment.InputEquipment
{
    /// <summary>
    /// Represents the EquipmentMaintenanceDepreciationView class
    /// </summary>
    public class EquipmentMaintenanceDepreciationView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceDepreciation>
    {
        /// <summary>
        /// Null when there is no parent view or the parent is another type; HarvestYear reads
        /// Parent.HarvestYearId directly, so that getter expects the row to sit under an
        /// EquipmentMaintenanceView.
        /// </summary>
        public EquipmentMaintenanceView Parent => ParentView as EquipmentMaintenanceView;

        /// <summary>
        /// The attribute ties this derived value to the parent's HarvestYearId, which is the only
        /// parent value the getter reads.
        /// </summary>
        [DependOn("Parent.HarvestYearId")]
        public int? HarvestYear
        {
            get
            {
                // The provider is fetched from Module on every read; an id the lookup does not
                // know returns a null entity and so a null year.
                var harvestYear = Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(Parent.HarvestYearId);
                if (harvestYear == null)
                    return null;

                return harvestYear.YearId;
            }
        }
        
        /// <summary>
        /// Only HasValue decides emptiness: a count of 0 still counts as filled, and only null
        /// makes the row empty.
        /// </summary>
        public bool IsEmpty => !HarvestYearCount.HasValue;

        public void Clear()
        {
            // The edit is opened before the count is reset, so the reset happens inside an edit on
            // this view; afterwards IsEmpty returns true.
            BeginEdit();
            HarvestYearCount = null;
        }
        #region generated members
        #region public fields
        /// <summary>
        /// Gets the EquipmentMaintenanceDepreciationView EntityInstanceProperty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceDepreciation, EquipmentMaintenanceDepreciationView> EquipmentMaintenanceDepreciationViewInstance =
            new EntityInstanceProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceDepreciation, EquipmentMaintenanceDepreciationView>();
        /// <summary>
        /// Gets the HarvestYearCount property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceDepreciation, EquipmentMaintenanceDepreciationView, System.Nullable<int>> HarvestYearCountProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceDepreciation, EquipmentMaintenanceDepreciationView, System.Nullable<int>>("HarvestYearCount");
        #endregion
        #region instance getters and setters
        /// <summary>
        /// Gets or sets the HarvestYearCount property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> HarvestYearCount
        {
            // Backs IsEmpty and Clear; null means no count has been entered.
            get { return this.GetValue<System.Nullable<int>>(HarvestYearCountProperty); }
            set { base.SetValue<System.Nullable<int>>(HarvestYearCountProperty, value); }
        }
        #endregion
        #endregion
    }
}
