/*
 * Holds one farm-labor line of an equipment maintenance record: the chosen labor id, a duration
 * and an order value, all stored through generated entity properties. A static handler on
 * FarmLaborId changes fills in the duration from the parent maintenance view when a non-empty
 * labor id is set on a row that has no duration yet. A row therefore picks up the parent's default
 * without overwriting a value already typed in. FarmLaborOverrideRightType returns Write once a
 * labor is chosen and Read before that.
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

using Lanlavik.PV.Common.Equipment; 

namespace Lanlavik.PV.Core.Equipment.InputEquipment
{
    /// <summary>
    /// Represents the EquipmentMaintenanceFarmLaborView class
    /// </summary>

    public class EquipmentMaintenanceFarmLaborView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor>
    {
        #region public methods

        /// <summary>
        /// Null when the parent view is missing or is not an EquipmentMaintenanceView.
        /// </summary>
        public EquipmentMaintenanceView Parent => ParentView as EquipmentMaintenanceView;

        /// <summary>
        /// Runs once per type before first use, so the handler is attached to the shared static
        /// FarmLaborIdProperty a single time and serves every instance of this view.
        /// </summary>
        static EquipmentMaintenanceFarmLaborView()
        {
            FarmLaborIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, Guid>>(FarmLaborIdProperty_Changed);
        }

        /// <summary>
        /// Static because it is attached to a static property descriptor; the row whose labor
        /// changed arrives as e.EntityView.
        /// </summary>
        private static void FarmLaborIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, Guid> e)
        {
            // Setting the labor back to Guid.Empty leaves Duration unchanged; only a real
            // selection applies the default.
            if (e.CurrentValue != Guid.Empty)
            {
                e.EntityView.InitDuration();
            }
        }

        private void InitDuration()
        {
            // Uses a direct cast rather than Parent, so this expects ParentView to be an
            // EquipmentMaintenanceView.
            var duration = ((EquipmentMaintenanceView)ParentView).Duration;
            // Copies only into an empty Duration. With parent Duration 8 and row Duration null,
            // the row gets 8; a row already at 5 keeps 5; a parent without a duration changes
            // nothing.
            if(!Duration.HasValue && duration.HasValue)
            {
                Duration = duration.Value;
            }
        }

        /// <summary>
        /// Recomputed from FarmLaborId, and GuidHelper treats Guid.Empty as no labor. A new row
        /// therefore starts at Read and switches to Write once a labor is picked.
        /// </summary>
        [DependOn("FarmLaborId")]
        public RightType FarmLaborOverrideRightType
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(FarmLaborId))
                {
                    return RightType.Write;
                }

                return RightType.Read;
            }
        }
        #endregion
        #region generated members
        #region public fields
        /// <summary>
        /// Gets the EquipmentMaintenanceFarmLaborView EntityInstanceProperty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView> EquipmentMaintenanceFarmLaborViewInstance =
            new EntityInstanceProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView>();
        /// <summary>
        /// Gets the Duration property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, System.Nullable<int>> DurationProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, System.Nullable<int>>("Duration");
        /// <summary>
        /// Gets the FarmLaborId property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, System.Guid> FarmLaborIdProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, System.Guid>("FarmLaborId");
        /// <summary>
        /// Gets the Order property name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, System.Nullable<short>> OrderProperty =
            new EntityValueProperty<Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor, EquipmentMaintenanceFarmLaborView, System.Nullable<short>>("Order");
        #endregion
        #region instance getters and setters
        /// <summary>
        /// Gets or sets the Duration property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Duration
        {
            // Holds the value InitDuration may copy from the parent, and also any value entered
            // directly.
            get { return this.GetValue<System.Nullable<int>>(DurationProperty); }
            set { base.SetValue<System.Nullable<int>>(DurationProperty, value); }
        }
        /// <summary>
        /// Gets or sets the FarmLaborId property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmLaborId
        {
            // Assigning here stores through FarmLaborIdProperty, the descriptor whose Changed
            // event the static constructor handles.
            get { return this.GetValue<System.Guid>(FarmLaborIdProperty); }
            set { base.SetValue<System.Guid>(FarmLaborIdProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Order property value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> Order
        {
            // Order is only stored and read here; no logic in this view uses it.
            get { return this.GetValue<System.Nullable<short>>(OrderProperty); }
            set { base.SetValue<System.Nullable<short>>(OrderProperty, value); }
        }
        #endregion
        #endregion

    }
}
